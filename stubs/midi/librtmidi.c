/* Stand-in for the MIDI device layer: this machine has no ALSA sequencer, so librtmidi's default
 * API (ALSA) gives no working handle. This shim, built as librtmidi.so and put first on
 * LD_LIBRARY_PATH, makes the two default constructors create the JACK API instead (jackd runs
 * with its dummy backend); every other symbol resolves from Debian's librtmidi.so.6, which it
 * links. */
#include <rtmidi/rtmidi_c.h>

RtMidiInPtr rtmidi_in_create_default(void)
{
    return rtmidi_in_create(RTMIDI_API_UNIX_JACK, "RtMidi Input Client", 100);
}

RtMidiOutPtr rtmidi_out_create_default(void)
{
    return rtmidi_out_create(RTMIDI_API_UNIX_JACK, "RtMidi Output Client");
}
