/*
 * Pins small pieces of core logic with no files, ports or servers involved. The tests cover grid
 * resolution from a controller layout and the normalising of MIDI port names. They also cover the
 * exact bytes of SysEx command frames and a JSON converter for boolean fields. The rest check text
 * sanitising for a device display, a few device readback rules and copying a profile. Each test
 * builds its input inline and asserts fixed expected values.
 */
using System.Text;
using System.Text.Json;
using IxleNor.Core.Controllers;
using IxleNor.Core.Daw.Cubase;
using IxleNor.Core.Garrotia.Hid;
using IxleNor.Core.Parameters;

namespace IxleNor.Tests;

public class CoreTests
{
    /// <summary>
    /// Builds a layout of N knob slots at offsets 0 to N-1, the only shape the resolver cases vary.
    /// </summary>
    static ControllerLayout Layout(int knobs) => new()
    {
        Slots = Enumerable.Range(0, knobs)
            .Select(i => new ControllerLayoutSlot { SlotOffset = i, SlotType = LayoutSlotType.Knob })
            .ToList()
    };

    [Fact]
    public void GridResolver_picks_blocks_by_divisibility()
    {
        Assert.Equal(new GridResolution(BuildingBlock.Garrotia, 2, 1), GridResolver.Resolve(Layout(24)));
        Assert.Equal(new GridResolution(BuildingBlock.Row8, 2, 1), GridResolver.Resolve(Layout(16)));
        Assert.Equal(new GridResolution(BuildingBlock.Row8, 1, 2), GridResolver.Resolve(Layout(4)));
        // Counts that no block divides evenly still resolve: 20 knobs gives the same result as 16,
        // and 5 the same as 4.
        Assert.Equal(new GridResolution(BuildingBlock.Row8, 2, 1), GridResolver.Resolve(Layout(20)));
        Assert.Equal(new GridResolution(BuildingBlock.Row8, 1, 2), GridResolver.Resolve(Layout(5)));
        // An empty layout is rejected rather than resolved to an empty grid.
        Assert.Throws<ArgumentException>(() => GridResolver.Resolve(Layout(0)));
    }

    [Fact]
    public void MidiPortNames_strip_the_platform_conventions()
    {
        // On Windows the input name "MIDIIN Keys 3" loses both the "IN" after "MIDI" and the
        // trailing index " 3".
        Assert.Equal("MIDI Keys", MidiPortNames.Comparable("MIDIIN Keys 3", isInput: true, windows: true));
        // Elsewhere a trailing " Out " is cut from an input name, surrounding spaces included.
        Assert.Equal("Launch Control", MidiPortNames.Comparable("Launch Control Out ", isInput: true, windows: false));
        Assert.Equal("Zoom", MidiPortNames.Comparable("Zoom", isInput: false, windows: false));
        // "2a" is not a bare number, so nothing is cut.
        Assert.Equal("Port 2a", MidiPortNames.WithoutWindowsIndex("Port 2a"));
    }

    [Fact]
    public void CubaseSysex_builds_the_frames_a_daw_connection_sends()
    {
        // Frame prints the first, second and last bytes as hex and everything between as ASCII, so
        // this frame carries the text "1|2|7|0.5": track, device, parameter index and value in
        // argument order.
        Assert.Equal("F0-30-1|2|7|0.5-F7", Frame(CubaseSysex.BuildSetWatchedParameter(1, 2, 7, 0.5f)));
        Assert.Equal(new byte[] { 0xF0, 0x1C, 0xF7 }, CubaseSysex.BuildUndo());
        Assert.Equal(new byte[] { 0xF0, 0x1D, 0xF7 }, CubaseSysex.BuildRedo());
        Assert.Equal("F0-25-1-F7", Frame(CubaseSysex.BuildConnect()));
        // With an argument of 0 the connect frame has no text payload, only its two leading bytes
        // and the end byte.
        Assert.Equal(new byte[] { 0xF0, 0x25, 0xF7 }, CubaseSysex.BuildConnect(0));
        // A frame holding just the start and end bytes has no command byte, so it parses to null.
        Assert.Null(CubaseSysex.Parse([0xF0, 0xF7]));
    }

    static string Frame(byte[] frame) =>
        $"{frame[0]:X2}-{frame[1]:X2}-{Encoding.ASCII.GetString(frame[2..^1])}-{frame[^1]:X2}";

    [Fact]
    public void BooleanNumberConverter_reads_numbers_and_booleans_and_writes_numbers()
    {
        // Numbers and JSON booleans are both accepted: 1 reads as true and 0 as false, while true
        // and false read as themselves.
        var parameter = JsonSerializer.Deserialize<Parameter>("""{"Boolean":1,"MetaParameter":0,"Automatable":true,"Bypass":false}""")!;
        Assert.True(parameter.Boolean);
        Assert.False(parameter.MetaParameter);
        Assert.True(parameter.Automatable);
        // On the way back out a true value is written as the number 1.
        Assert.Contains("\"Boolean\":1", JsonSerializer.Serialize(parameter));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Parameter>("""{"Bypass":"yes"}"""));
    }

    [Fact]
    public void GarrotiaText_keeps_printable_ascii_before_cutting()
    {
        // Characters outside printable ASCII are dropped before the length cut. The é and the
        // newline go, which leaves "Cutoff", already within 13.
        Assert.Equal("Cutoff", GarrotiaText.Sanitize("Cu\u00e9toff\n", 13));
        // Dropping é first turns "Résonance" into "Rsonance", and cutting to 3 gives "Rso", not
        // "Ré" plus a character.
        Assert.Equal("Rso", GarrotiaText.Sanitize("R\u00e9sonance", 3));
    }

    [Fact]
    public void Device_readbacks_keep_their_rules_for_a_steady_lamp_a_left_swipe_and_a_discrete_knob()
    {
        var lamp = new Core.Daw.LogicPro.LogicMuteLamp();
        Assert.Null(lamp.Report(1, lit: true, mayBlink: true, nowMs: 0));
        Assert.Null(lamp.Report(1, lit: true, mayBlink: true, nowMs: 600));
        // Neither lit report is returned at once. By 1000 ms, lamp 1 is reported as settled.
        Assert.Equal([1], lamp.Settled(1000));

        byte[] events = new byte[GarrotiaFrame.PayloadSize];
        events[7] = 0x10; // status bit 28
        Assert.Equal(Navigation.Left, PkgEvents.FromBytes(events).GetNavigation());

        var discrete = new Core.Devices.GarrotiaKnobConfig(5, Core.Controls.ControlBehaviorType.Discrete);
        // Fine tuning leaves a discrete knob's config exactly as it was.
        Assert.Equal(discrete, discrete.WithFineTuning(Core.Devices.FineTuningGranularity.Fine));
    }

    [Fact]
    public void A_copied_profile_takes_its_own_pages_and_a_processing_upload_stays_in_flight()
    {
        var original = new Core.Profiles.Profile { ProfilePages = [new() { Id = 7, PageName = "Page 1", ParameterMappings = [new() { Id = 9, DeviceIndex = 3 }] }] };
        var copy = new Core.Profiles.Profile(original);
        copy.ResetIds();
        // Resetting the copy's ids leaves the original's page id 7 and mapping id 9 intact. The
        // copy therefore holds its own page and mapping objects, not shared ones.
        Assert.Equal((7, 9), (original.ProfilePages.Single().Id, original.ProfilePages.Single().ParameterMappings.Single().Id));
        Assert.Equal(("Page 1", 3), (copy.ProfilePages.Single().PageName, copy.ProfilePages.Single().ParameterMappings.Single().DeviceIndex));

        Assert.True(Core.Sync.CloudSyncProgress.IsInFlight(Core.Sync.CloudSyncState.Processing));
    }
}
