/*
 * Checks the model's slots against the context: the count must equal Capacity, and every index
 * must belong to a mappable parameter. The first failure sets FailureReason and returns; IsValid
 * is set only when all checks pass.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxleNor.Runtime.Mapping.Steps;

public class ValidateMappingStep : IProfileMappingStep
{
	public Task ExecuteAsync(ProfileMappingContext context, CancellationToken ct)
	{
		if (context.SlotAssignment.Length != context.Capacity)
		{
			context.FailureReason = $"Slot assignment length {context.SlotAssignment.Length} != capacity {context.Capacity}.";
			return Task.CompletedTask;
		}

		// Duplicate indices pass, so one parameter may fill several slots. The length check comes
		// first; for example, with capacity 8, a 7-element array fails before any index is
		// examined.
		var validIndices = context.MappableParameters.Select(p => p.Index).ToHashSet();
		foreach (var idx in context.SlotAssignment)
		{
			if (!validIndices.Contains(idx))
			{
				context.FailureReason = $"Slot assignment contains invalid parameter index {idx}.";
				return Task.CompletedTask;
			}
		}

		context.IsValid = true;
		return Task.CompletedTask;
	}
}
