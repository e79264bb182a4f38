/*
 * Plugin formats and host-internal device kinds with explicit integer values; Unknown is zero.
 */
namespace IxleNor.Core.Plugins;

public enum PluginFormat
{
    Unknown = 0,
    Vst3 = 1,
    Au = 2,
    AbletonInternal = 3,
    LogicProInternal = 4,
    CubaseInternal = 5,
    BitwigInternal = 6,
    Ardour = 7,
    NativeDevice = 8,
    ClapNative = 9,
    Xfer = 10
}
