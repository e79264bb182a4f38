using IxleNor.Core.Platform;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// The user's Documents folder — where the DAW script installers look for their install targets,
/// and which macOS's privacy controls may withhold.
/// </summary>
internal static class DocumentsFolder {
    /// <summary>
    /// The Documents folder, falling back to a "Documents" folder under HOME (or the user profile)
    /// when the platform reports none. Null when no home folder is known either.
    /// </summary>
    public static string? Path() {
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // An empty string from GetFolderPath means the platform has no Documents folder, so the
        // HOME fallback takes over.
        if (!string.IsNullOrEmpty(documents)) {
            return documents;
        }

        // HOME is preferred over the profile folder, and an empty HOME is not replaced by the
        // profile folder: it yields null.
        var home = Environment.GetEnvironmentVariable("HOME")
                   ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return string.IsNullOrEmpty(home) ? null : System.IO.Path.Combine(home, "Documents");
    }

    // A bare directory scan — nothing is created or written. A privacy refusal from the scan means
    // the folder is withheld; any other I/O failure does not.
    public static bool IsWithheld() {
        var documents = Path();
        if (documents == null) {
            return false;
        }

        try {
            // Any() forces the enumeration so a refusal is raised here rather than deferred.
            Directory.EnumerateFileSystemEntries(documents).Any();
            return false;
        } catch (Exception e) when (PrivacyRefusal.Is(e)) {
            return true;
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            return false;
        }
    }
}
