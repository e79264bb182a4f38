namespace IxleNor.Runtime.Mapping;

/// <summary>
/// One step applied to a shared mapping context.
/// </summary>
public interface IProfileMappingStep
{
    Task ExecuteAsync(ProfileMappingContext context, CancellationToken ct);
}
