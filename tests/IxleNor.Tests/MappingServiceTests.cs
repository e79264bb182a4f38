/*
 * Drives the mapping service end to end against a temporary database, with one Recorder object
 * taking the place of both the DAW connection and the device link, so every outgoing call becomes
 * a line of text. Device events are built as raw packets by Events, and host feedback is fed in as
 * FeedbackMessage values; the test then asserts on the recorded lines. The steps run in order and
 * share state: the plugin announced by the last PluginInfo decides which profile later knob turns
 * and feedback resolve against.
 */
using IxleNor.Core.Controls;
using IxleNor.Core.Daw;
using IxleNor.Core.Devices;
using IxleNor.Core.Logging;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;
using IxleNor.Data;
using IxleNor.PluginScanner;
using IxleNor.Runtime;
using IxleNor.Runtime.Plugins;
using IxleNor.Runtime.Settings;
using Microsoft.Extensions.Configuration;

namespace IxleNor.Tests;

/// <summary>The Garrotia device bridge, handed device events and DAW feedback as the device transport would.</summary>
[Collection("AppEnvironment")]
public class MappingServiceTests
{
    /// <summary>What reaches the DAW (a host other than Cubase, which takes no parameter sends) and the device.</summary>
    private sealed class Recorder : IDawService, IDeviceCommunicationService
    {
        /// <summary>
        /// Each outgoing call becomes one string in one of these lists; Record locks the list, so
        /// calls arriving from other threads add their lines one at a time.
        /// </summary>
        public List<string> Daw { get; } = [];
        public List<string> Device { get; } = [];

        public DawType DawType => DawType.AbletonLive;
        public Task SendParameterChangeAsync(int trackIndex, int deviceIndex, int absoluteIndex, float normalizedValue) =>
            Record(Daw, $"param {absoluteIndex} = {normalizedValue}");
        public Task SendUndoAsync() => Record(Daw, "undo");
        public Task SendRedoAsync() => Record(Daw, "redo");
        public void Dispose() { }

        /// <summary>
        /// A single update goes through the batch form, so both record one line of "name = value"
        /// entries joined by commas.
        /// </summary>
        public Task SendParameterUpdateAsync(IParameterMapping mapping, Plugin plugin, Profile profile, LedStates leds, InfoSelectorStates selectors) =>
            SendParameterUpdatesAsync([mapping], plugin, profile, leds, selectors);
        public Task SendParameterUpdatesAsync(List<IParameterMapping> mappings, Plugin plugin, Profile profile, LedStates leds, InfoSelectorStates selectors) =>
            Record(Device, string.Join(", ", mappings.Select(m => $"{m.Parameter.Name} = {m.DeviceValue.CurrentValue}")));
        /// <summary>
        /// A null profile records as "page " with a trailing space, which is how the first
        /// assertion tells that no profile was loaded.
        /// </summary>
        public Task SendPageAsync(Plugin plugin, Profile profile, LedStates leds, InfoSelectorStates selectors, DawType dawType, bool forceRefresh) =>
            Record(Device, $"page {profile?.CurrentPageIndex}");
        public Task SendClearPageWithTextAsync(string text, LedStates leds, InfoSelectorStates selectors, DawType dawType, uint backgroundImageId = 0) => Record(Device, text);
        public Task SendTextPageAsync(string text, LedStates leds) => Record(Device, text);
        /// <summary>
        /// Image requests and uploads are not recorded, so they never show up in the assertions.
        /// </summary>
        public Task SendBackgroundImageRequestAsync(int imageId) => Task.CompletedTask;
        public Task SendBackgroundImageAsync(PluginBackgroundImage image) => Task.CompletedTask;

        private static Task Record(List<string> calls, string call) { lock (calls) calls.Add(call); return Task.CompletedTask; }
    }

    /// <summary>
    /// Builds a 32-byte event packet: the event bits as a uint at offset 0, the status bits at
    /// offset 4, and one 16-bit knob value at offset 8 plus two bytes per knob, so knob 5 lands at
    /// offset 18. Values are written in the machine's byte order.
    /// </summary>
    static PkgEvents Events(uint events, uint status = 0, int knob = 0, ushort value = 0)
    {
        var bytes = new byte[32];
        BitConverter.TryWriteBytes(bytes.AsSpan(0), events);
        BitConverter.TryWriteBytes(bytes.AsSpan(4), status);
        BitConverter.TryWriteBytes(bytes.AsSpan(8 + 2 * knob), value);
        return PkgEvents.FromBytes(bytes);
    }

    /// <summary>
    /// One page with a single knob on device index 0, mapped to the given parameter id with 97
    /// steps; later the values 24 and 96 come out as 0.25 and 1, steps of 1/96.
    /// </summary>
    static ProfilePage Page(int index, int parameterId) => new()
    {
        PageIndex = index, PageName = $"P{index}",
        ParameterMappings = [new ParameterMapping { ParameterId = parameterId, DeviceIndex = 0, ControlType = ControlType.Knob, Steps = 97 }]
    };

    [Fact]
    public async Task Knob_switches_and_feedback_pass_between_the_device_and_the_daw_through_the_default_profile()
    {
        using var temp = new TempDatabase();
        var plugins = new SqlitePluginRepository(temp.Factory);
        var profiles = new SqliteProfileRepository(temp.Factory);
        await plugins.UpsertAsync(TempDatabase.Plugin("Filter", 3));
        // Parameter ids in index order, so ids[2] is the parameter with index 2; the default
        // profile maps it on page 0 and ids[0] on page 1.
        var ids = (await plugins.GetParametersAsync(1)).OrderBy(p => p.Index).Select(p => p.Id).ToArray();
        await profiles.UpsertAsync(new Profile { PluginId = 1, Name = "Default", IsDefault = true, ProfilePages = [Page(0, ids[2]), Page(1, ids[0])] });
        var logger = new ConsoleLoggerService();
        var recorder = new Recorder();
        TheProgram.Reset();
        Directory.CreateDirectory(TheProgram.WorkingDirectory);
        // The recorder is passed as both the DAW service and the device communication service, and
        // the settings come from an empty configuration.
        var mapping = new MappingService(logger,
            new PluginProfileService(logger, plugins, profiles, new PluginCacheService(), new ProfileCacheService(),
                new PluginScannerService(logger, new ScannerSettings(1, 30, []), null!), recorder),
            recorder, recorder, profiles, new JsonSettingsService(new ConfigurationBuilder().Build()));

        // With no plugin loaded yet, host updates and an undo state change find no profile.
        await mapping.ProcessFeedbackAsync(new FeedbackMessage { Type = FeedbackType.ParameterProcessValueUpdate, Data = new ParameterInfo { Id = 3, Value = 0.5f } });
        await mapping.ProcessFeedbackAsync(new FeedbackMessage { Type = FeedbackType.ParameterDisplayValueUpdate, Data = new ParameterInfo { Id = 3, DisplayValue = "50" } });
        await mapping.ProcessFeedbackAsync(new FeedbackMessage { Type = FeedbackType.UndoRedoState, Data = new EditHistoryState(true, false) });
        // Only a page send without a profile reaches the device; the value updates and the undo
        // state produce nothing there.
        Assert.Equal(["page "], recorder.Device);

        await mapping.ProcessFeedbackAsync(new FeedbackMessage
        {
            Type = FeedbackType.PluginInfo, Data = new DeviceInfo { Name = "Filter", Vendor = "Acme", Version = "1.0.0", Format = PluginFormat.Vst3 }
        });
        // Knob 0 at 24 on page 0 sends parameter 2 at 24/96 = 0.25; knob 5 has no mapping and adds
        // nothing to the DAW list, and the two status events come out as undo and redo.
        await mapping.HandleDeviceEventsAsync(Events(1u << 16, knob: 0, value: 24));
        await mapping.HandleDeviceEventsAsync(Events(1u << 21, knob: 5, value: 24));
        await mapping.HandleDeviceEventsAsync(Events(1u << 14, status: 1u << 14));
        await mapping.HandleDeviceEventsAsync(Events(1u << 15, status: 1u << 15));
        Assert.Equal(["param 2 = 0.25", "undo", "redo"], recorder.Daw);

        await mapping.ProcessFeedbackAsync(new FeedbackMessage
        {
            Type = FeedbackType.ParameterProcessValueUpdate, Data = new ParameterInfo { Id = 3, Value = 0.75f }
        });
        // Host feedback for parameter id 3 reaches the device as the mapped parameter's name with
        // its new value.
        Assert.Equal("Param 2 = 0.75", recorder.Device[^1]);

        // Index 5 is past the last of the two pages, and the device is shown page 1.
        await mapping.ChangePageAsync(5);
        Assert.Equal("page 1", recorder.Device[^1]);
        // Knob 0 now drives page 1's parameter, index 0, and 96 of 96 steps sends 1.
        await mapping.HandleDeviceEventsAsync(Events(1u << 16, knob: 0, value: 96));
        Assert.Equal("param 0 = 1", recorder.Daw[^1]);

        // A device of the DAW's own is laid out from the parameters the host reports and stored.
        await mapping.ProcessFeedbackAsync(new FeedbackMessage
        {
            Type = FeedbackType.PluginInfo, Data = new DeviceInfo { Name = "Echo", Vendor = "Ableton", Version = "1.0", Format = PluginFormat.AbletonInternal }
        });
        // The reported parameter and the done message make the service store the device with a
        // default profile of one page holding one mapping.
        await mapping.ProcessFeedbackAsync(new FeedbackMessage { Type = FeedbackType.ParameterInfo, Data = new ParameterInfo { Id = 1, Name = "Feedback", Value = 0.5f, Max = 1 } });
        await mapping.ProcessFeedbackAsync(new FeedbackMessage { Type = FeedbackType.PluginInfoDone });
        var echo = (await plugins.GetAllAsync()).Single(p => p.Name == "Echo");
        Assert.Equal("Feedback", (await profiles.GetDefaultForPluginAsync(echo.Id, ProfileIncludes.All))!.ProfilePages.Single().ParameterMappings.Single().Parameter.Name);

        // One whose host reports no vendor is not stored, yet is switched to.
        await mapping.ProcessFeedbackAsync(new FeedbackMessage
        {
            Type = FeedbackType.PluginInfo, Data = new DeviceInfo { Name = "Saturator", Vendor = "", Version = "1.0", Format = PluginFormat.AbletonInternal }
        });
        await mapping.ProcessFeedbackAsync(new FeedbackMessage { Type = FeedbackType.ParameterInfo, Data = new ParameterInfo { Id = 1, Name = "Drive", Value = 0.5f, Max = 1 } });
        await mapping.ProcessFeedbackAsync(new FeedbackMessage { Type = FeedbackType.PluginInfoDone });
        // The last device line being page 0 is what shows the switch took place.
        Assert.Equal("page 0", recorder.Device[^1]);
    }
}
