/*
 * Reads secrets from environment variables, trying the exact name first and then its UPPER_SNAKE
 * form.
 */
namespace IxleNor.Runtime.Secrets;

public class EnvironmentSecretsService : ISecretsService
{
    /// <summary>
    /// Never throws. A name missing under both spellings yields null. An underscore is added before
    /// every capital except the first, so a run of capitals splits letter by letter: "ApiURL" is
    /// tried as "API_U_R_L".
    /// </summary>
    public Task<string?> GetAsync(string name)
    {
        // Try exact name, then UPPER_SNAKE as fallback (PascalCase -> UPPER_SNAKE)
        var value = Environment.GetEnvironmentVariable(name)
                 ?? Environment.GetEnvironmentVariable(ToUpperSnakeCase(name));
        return Task.FromResult(value);
    }

    // "IxlenorGcsBucketName" -> "IXLENOR_GCS_BUCKET_NAME"
    private static string ToUpperSnakeCase(string name) =>
        string.Concat(name.Select((c, i) => char.IsUpper(c) && i > 0 ? "_" + c : c.ToString())).ToUpper();
}
