/*
 * Turns the slot assignment into a one-page AI profile. Each slot becomes a knob mapping whose
 * device index is the slot position, and the profile, page and mappings are linked both ways
 * before the profile is stored in context.Result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Mapping.Steps;

public class BuildProfileStep : IProfileMappingStep
{
	/// <summary>
	/// The paramByIndex lookup throws for a slot index that is not among the mappable parameters,
	/// so this step relies on ValidateMappingStep having passed. Repeated indices yield several
	/// mappings to the same parameter; for example, slots [7,3,7] map parameter Index 7 to devices
	/// 0 and 2.
	/// </summary>
	public Task ExecuteAsync(ProfileMappingContext context, CancellationToken ct)
	{
		// Build a fast lookup: virtual parameter index → backend Parameter (for Id)
		var paramByIndex = context.MappableParameters.ToDictionary(p => p.Index);

		// SlotAssignment[slot] = virtual parameter index
		// We iterate in slot order, so DeviceIndex == slot (0-based)
		var mappings = context.SlotAssignment
			.Select((paramIndex, slotIndex) => new ParameterMapping
			{
				ParameterId = paramByIndex[paramIndex].Id,
				DeviceIndex = slotIndex,
				ControlType = ControlType.Knob,
			})
			.ToList();

		var page = new ProfilePage
		{
			PageName = "Main",
			PageIndex = 0,
			ParameterMappings = mappings,
		};

		// A VendorPrefixedName of X on a 2×4 grid gives the name "X (2×4)". OwnerId is a fresh
		// Guid on every build.
		var profile = new Profile
		{
			PluginId = context.Plugin.Id,
			Name = $"{context.Plugin.VendorPrefixedName} ({context.Rows}×{context.Cols})",
			ProfileType = ProfileType.Ai,
			ProfilePages = [page],
			CreatedAt = DateTime.UtcNow,
			UpdatedAt = DateTime.UtcNow,
			OwnerId = Guid.NewGuid(),
		};

		// Back-references are set only after both objects exist, because the page is created
		// before the profile it points to.
		page.Profile = profile;
		foreach (var m in mappings)
			m.ProfilePage = page;

		context.Result = profile;
		return Task.CompletedTask;
	}
}
