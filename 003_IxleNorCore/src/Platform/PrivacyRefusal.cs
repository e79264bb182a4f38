using System.IO;

namespace IxleNor.Core.Platform;

/// <summary>
/// Recognises a Full Disk Access refusal: an
/// <see cref="UnauthorizedAccessException"/> whose inner
/// <see cref="IOException"/> carries EPERM.
/// </summary>
public static class PrivacyRefusal
{
    // EPERM.
    private const int OperationNotPermitted = 1;

    /// <summary>
    /// The EPERM code must sit directly on the inner exception's HResult. A bare
    /// UnauthorizedAccessException does not match.
    /// </summary>
    public static bool Is(Exception ex) =>
        ex is UnauthorizedAccessException { InnerException: IOException { HResult: OperationNotPermitted } };
}
