namespace IxleNor.Runtime.Secrets;

/// <summary>
/// Names under which these values are stored in the vault; renaming one breaks lookup of the stored
/// secret.
/// </summary>
public static class VaultSecretKeys
{
    public const string OpenAiApiKey = "OpenAiApiKey";
    public const string GoogleServiceAccountPrivateKeyId = "GoogleServiceAccountPrivateKeyId";
    public const string GoogleServiceAccountPrivateKey = "GoogleServiceAccountPrivateKey";
    public const string GoogleDriveMainFolderId = "GoogleDriveMainFolderId";
    public const string GoogleDrivePluginFolderId = "GoogleDrivePluginFolderId";
}
