/*
 * Runs the mapping steps in list order on one shared context and returns that same context. It
 * stops after the first step that leaves FailureReason set. Later steps read what earlier ones
 * wrote, so the order of the list matters.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxleNor.Runtime.Mapping;

public class ProfileMappingPipeline
{
	private readonly IReadOnlyList<IProfileMappingStep> _steps;

	public ProfileMappingPipeline(IReadOnlyList<IProfileMappingStep> steps)
	{
		_steps = steps;
	}

	public async Task<ProfileMappingContext> RunAsync(ProfileMappingContext context, CancellationToken ct)
	{
		foreach (var step in _steps)
		{
			await step.ExecuteAsync(context, ct);

			// This is checked after each step, so a FailureReason set before the run still lets
			// the first step execute.
			if (context.FailureReason != null)
				break;
		}

		return context;
	}
}
