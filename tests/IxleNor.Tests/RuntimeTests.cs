/*
 * Tests the runtime pieces that turn a stored profile into controller slots: linear translation
 * onto a saved layout, slot assignment from a ranked profile, and conversion of a Garrotia profile
 * into ranked pairs. It also tests the environment-variable secrets lookup. Each test builds its
 * own inputs, and only the translation test uses a temporary database.
 */
using IxleNor.Core.Cloud;
using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;
using IxleNor.Data;
using IxleNor.Runtime.Controllers;
using IxleNor.Runtime.Secrets;

namespace IxleNor.Tests;

public class RuntimeTests
{
    /// <summary>
    /// Builds a page whose mappings are given as (parameter id, device index, control type)
    /// triples.
    /// </summary>
    static ProfilePage Page(int index, params (int ParameterId, int DeviceIndex, ControlType Type)[] mappings) => new()
    {
        PageIndex = index, PageName = $"P{index}",
        ParameterMappings = mappings.Select(m => new ParameterMapping { ParameterId = m.ParameterId, DeviceIndex = m.DeviceIndex, ControlType = m.Type }).ToList()
    };

    [Fact]
    public async Task Translation_takes_parameters_by_page_then_slot_once_each_up_to_the_layout_and_is_stored()
    {
        using var temp = new TempDatabase();
        var plugins = new SqlitePluginRepository(temp.Factory);
        await plugins.UpsertAsync(TempDatabase.Plugin("Filter", 4));
        var ids = (await plugins.GetParametersAsync(1)).OrderBy(p => p.Index).Select(p => p.Id).ToArray();
        // Pages are listed out of order: page 1 maps ids[3], while page 0 maps ids[2] to device 1
        // and ids[1] to device 0.
        var profile = new Profile
        {
            PluginId = 1, Name = "Stock",
            ProfilePages = [Page(1, (ids[3], 0, ControlType.Knob)), Page(0, (ids[2], 1, ControlType.Knob), (ids[1], 0, ControlType.Knob))]
        };
        await new SqliteProfileRepository(temp.Factory).UpsertAsync(profile);

        await using var db = new IxleNorDbContext(temp.Options);
        var layouts = new SqliteControllerLayoutRepository(db);
        // A 1×2 grid gives a layout of two slots.
        var layout = await new ControllerLayoutService(layouts).GetOrCreateAsync(1, 2);
        await layouts.SaveAsync(layout);
        Assert.Equal(2, (await layouts.GetByGridAsync(1, 2))!.Slots.Count);
        var service = new ProfileTranslationService(new SqliteTranslatedProfileRepository(db), new LinearProfileTranslationStrategy());
        var translated = await service.GetOrCreateAsync(profile, layout);

        // Page 0 comes first and its mappings go by device index, so slot 0 gets ids[1] and slot 1
        // gets ids[2]; ids[3] on page 1 finds no slot left.
        Assert.Equal([(0, ids[1]), (1, ids[2])], translated.Slots.Select(s => (s.AbsoluteIndex, s.ParameterId)));
        // A second call for the same profile and layout returns the stored translation with the
        // same id.
        Assert.Equal(translated.Id, (await service.GetOrCreateAsync(profile, layout)).Id);
    }

    [Fact]
    public void Ranked_pairs_fill_slots_in_rank_order_leaving_unknown_parameters_empty()
    {
        // A 1×8 layout, so slots 0 to 7.
        var layout = ProfileTranslator.Translate(1, 8);
        List<Parameter> parameters = [new() { Id = 10, UniqueId = "a" }, new() { Id = 11, UniqueId = "b" }];
        var ranked = new RankedProfile
        {
            Pairs =
            [
                new() { KnobParameterUniqueId = "b", Rank = 2 }, new() { KnobParameterUniqueId = "x", Rank = 1 },
                new() { KnobParameterUniqueId = "a", Rank = 0 }, new() { KnobParameterUniqueId = "a", Rank = 3 }
            ]
        };

        // Pairs are taken by rank: rank 0 "a" fills slot 0 with id 10, rank 1 "x" matches no
        // parameter so slot 1 stays empty, rank 2 "b" fills slot 2 with id 11, and the second "a"
        // at rank 3 adds no slot.
        var slots = new RankedSlotAssignmentService(null!).Assign(ranked, layout, parameters);

        Assert.Equal([(0, 10), (2, 11)], slots.Select(s => (s.AbsoluteIndex, s.ParameterId)));
    }

    [Fact]
    public void GarrotiaToRankedConverter_pairs_knob_and_button_per_slot_and_ranks_them_in_order()
    {
        List<Parameter> parameters = [new() { Id = 1, UniqueId = "cut" }, new() { Id = 2, UniqueId = "on" }, new() { Id = 3, UniqueId = "res" }];
        var profile = new Profile
        {
            ProfilePages =
            [
                Page(1, (3, 0, ControlType.Knob), (99, 1, ControlType.Knob)),
                Page(0, (2, 0, ControlType.Button), (1, 0, ControlType.Knob), (2, 1, ControlType.Button))
            ]
        };

        // Page 0 is read first: its device 0 holds knob "cut" with button "on" and takes rank 0,
        // while page 1's knob "res" has no button and takes rank 1. Page 0's button-only slot and
        // page 1's unknown id 99 give no pair.
        var ranked = GarrotiaToRankedConverter.Convert("UID", profile, parameters);

        Assert.Equal([("cut", "on", 0), ("res", null, 1)],
            ranked.Pairs.Select(p => (p.KnobParameterUniqueId, p.ButtonParameterUniqueId, p.Rank)));
    }

    [Fact]
    public async Task EnvironmentSecretsService_prefers_the_exact_name_then_upper_snake()
    {
        var secrets = new EnvironmentSecretsService();
        // Only the upper-snake form is set at first, so it is found from the camel-case name.
        Environment.SetEnvironmentVariable("IXLENOR_TEST_KEY", "snake");
        Assert.Equal("snake", await secrets.GetAsync("IxlenorTestKey"));
        Environment.SetEnvironmentVariable("IxlenorTestKey", "exact");
        // Once the exact name is also set, it wins.
        Assert.Equal("exact", await secrets.GetAsync("IxlenorTestKey"));
        Assert.Null(await secrets.GetAsync("IxlenorMissingKey"));
        // Both variables are cleared so later tests in the process do not see them.
        Environment.SetEnvironmentVariable("IXLENOR_TEST_KEY", null);
        Environment.SetEnvironmentVariable("IxlenorTestKey", null);
    }
}
