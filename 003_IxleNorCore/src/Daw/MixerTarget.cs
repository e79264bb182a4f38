/*
 * Names the mixer controls: volume, pan, send, mute, solo, main volume.
 */
namespace IxleNor.Core.Daw;

public enum MixerTarget
{
    Volume,
    Pan,
    Send,
    Mute,
    Solo,
    MainVolume,
}
