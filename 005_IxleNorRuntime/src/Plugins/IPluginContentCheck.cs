using IxleNor.Core.Plugins;

namespace IxleNor.Runtime.Plugins;

// Content a plugin needs besides its binary, such as a sound library.
public interface IPluginContentCheck
{
    PluginMatch Match { get; }
    bool IsContentInstalled();
}
