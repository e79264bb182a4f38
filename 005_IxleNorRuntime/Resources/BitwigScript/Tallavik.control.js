var SCRIPT_VERSION = "1.0.0";
// Tallavik's Bitwig Studio controller script. The program's DAW connection sends SysEx frames on
// its MIDI port "Tallavik": F0 30 "track|device|index|value" F7 sets a parameter of the cursor
// device, F0 1C F7 is undo, F0 1D F7 is redo.
loadAPI(17);

host.defineController("Tallavik", "Tallavik", SCRIPT_VERSION, "5b3f0c1e-7f2a-4c1d-9a6e-3d2b8e4f1a70", "Tallavik");
host.defineMidiPorts(1, 0);
host.addDeviceNameBasedDiscoveryPair(["Tallavik"], []);

var PARAMETER_COUNT = 8;
var application;
var remoteControls;

function init() {
    application = host.createApplication();
    remoteControls = host.createCursorTrack(0, 0).createCursorDevice().createCursorRemoteControlsPage(PARAMETER_COUNT);
    host.getMidiInPort(0).setSysexCallback(onSysex);
}

function onSysex(data) {
    var header = parseInt(data.substring(2, 4), 16);
    var text = "";
    for (var i = 4; i < data.length - 2; i += 2) {
        text += String.fromCharCode(parseInt(data.substring(i, i + 2), 16));
    }

    if (header === 0x30) {
        var fields = text.split("|");
        var index = parseInt(fields[fields.length - 2], 10);
        if (index >= 0 && index < PARAMETER_COUNT) {
            remoteControls.getParameter(index).setImmediately(parseFloat(fields[fields.length - 1]));
        }
    } else if (header === 0x1C) {
        application.undo();
    } else if (header === 0x1D) {
        application.redo();
    }
}

function exit() {
}
