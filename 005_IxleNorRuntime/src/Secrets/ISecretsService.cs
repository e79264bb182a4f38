namespace IxleNor.Runtime.Secrets;

/// <summary>
/// Resolves a secret value by its vault name.
/// </summary>
public interface ISecretsService
{
    Task<string?> GetAsync(string name);
}
