namespace IxleNor.Core.Devices;

/// <summary>
///     Provides data about a package event.
/// </summary>
public abstract class DevicePackageReceivedEventArgs : EventArgs
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="DevicePackageReceivedEventArgs" /> class.
    /// </summary>
    /// <param name="data">The data contained in the package.</param>
    protected DevicePackageReceivedEventArgs(byte[] data)
    {
        // Null is rejected at construction, so Data is never null for any derived package.
        Data = data ?? throw new ArgumentNullException(nameof(data));
    }

    /// <summary>
    ///     Gets the raw byte data of the package.
    /// </summary>
    public byte[] Data { get; }
}
