/* Stand-in for a MIDI controller (a device the program can't have here): opens a JACK MIDI output
 * named after the controller and sends one control change for each "channel cc value" line read
 * from standard input. Usage: controller "Knob Box" */
#include <stdio.h>
#include <rtmidi/rtmidi_c.h>

int main(int argc, char **argv)
{
    const char *name = argc > 1 ? argv[1] : "Knob Box";
    RtMidiOutPtr out = rtmidi_out_create(RTMIDI_API_UNIX_JACK, name);
    if (!out->ok) {
        fprintf(stderr, "%s\n", out->msg);
        return 1;
    }
    rtmidi_open_virtual_port(out, name);
    printf("ready\n");
    fflush(stdout);

    int channel, cc, value;
    while (scanf("%d %d %d", &channel, &cc, &value) == 3) {
        unsigned char message[3] = {0xB0 | (channel & 0x0F), cc & 0x7F, value & 0x7F};
        rtmidi_out_send_message(out, message, sizeof message);
        printf("sent %d %d %d\n", channel, cc, value);
        fflush(stdout);
    }
    rtmidi_out_free(out);
    return 0;
}
