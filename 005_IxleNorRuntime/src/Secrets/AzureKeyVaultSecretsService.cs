/*
 * Reads secrets from Azure Key Vault, authenticating with DefaultAzureCredential. A secret that
 * does not exist comes back as null. Any other failure except cancellation prints a warning and
 * also returns null, while cancellation propagates to the caller.
 */
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;

namespace IxleNor.Runtime.Secrets;

public class AzureKeyVaultSecretsService : ISecretsService
{
    private readonly SecretClient _client;

    public AzureKeyVaultSecretsService(string vaultUrl)
    {
        _client = new SecretClient(new Uri(vaultUrl), new DefaultAzureCredential());
    }

    public async Task<string?> GetAsync(string name)
    {
        try
        {
            // The first Value is the response's KeyVaultSecret, and the second is that secret's
            // text.
            return (await _client.GetSecretAsync(name)).Value.Value;
        }
        catch (Azure.RequestFailedException ex) when (ex.Status == 404)
        {
            return null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Console.WriteLine($"Warning: Could not retrieve secret '{name}' from Key Vault: {ex.Message}");
            return null;
        }
    }
}
