/*
 * Narrows AllParameters to non-null entries that are not bypass, boolean or meta parameters. An
 * empty result sets FailureReason so the pipeline stops.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxleNor.Runtime.Mapping.Steps;

public class FilterParametersStep : IProfileMappingStep
{
	public Task ExecuteAsync(ProfileMappingContext context, CancellationToken ct)
	{
		context.MappableParameters = context.AllParameters
			.Where(p => p is not null && !p.Bypass && !p.Boolean && !p.MetaParameter)
			.ToList();

		if (context.MappableParameters.Count == 0)
		{
			context.FailureReason = "No mappable parameters found after filtering.";
		}

		return Task.CompletedTask;
	}
}
