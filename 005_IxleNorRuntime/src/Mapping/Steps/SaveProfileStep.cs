/*
 * Persists context.Result through the repository's upsert. A missing profile or any exception from
 * the save becomes FailureReason rather than being thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxleNor.Core.Data;

namespace IxleNor.Runtime.Mapping.Steps;

public class SaveProfileStep : IProfileMappingStep
{
	private readonly IProfileRepository _profileRepository;

	public SaveProfileStep(IProfileRepository profileRepository)
	{
		_profileRepository = profileRepository;
	}

	public async Task ExecuteAsync(ProfileMappingContext context, CancellationToken ct)
	{
		// Result stays null when no earlier step built a profile.
		if (context.Result is null)
		{
			context.FailureReason = "No profile to save.";
			return;
		}

		try
		{
			await _profileRepository.UpsertAsync(context.Result);
		}
		catch (Exception ex)
		{
			context.FailureReason = $"Failed to save profile: {ex.Message}";
		}
	}
}
