using IxleNor.Core.Plugins;

namespace IxleNor.Core.Sync;

/// <summary>
/// The wire shape of one cloud plugin's identity.
/// <para>
/// The cloud de-duplicates its registry on these five fields — name, vendor,
/// version, bundle name, format.
/// </para>
/// <para>
/// A value, not a <see cref="Plugins.Plugin"/>: the response layer records the
/// identities the cloud holds without holding plugin rows to do it.
/// </para>
/// </summary>
public readonly record struct CloudPluginKey(
    string Name,
    string Vendor,
    string Version,
    string BundleName,
    PluginFormat Format);
