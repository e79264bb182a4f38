// Version: 1.0.0
// Tallavik's Cubase MIDI Remote driver. The program's DAW connection sends SysEx frames on its
// MIDI port "Tallavik": F0 30 "track|device|index|value" F7 sets a parameter of the selected
// track's focused plug-in, F0 1C F7 is undo, F0 1D F7 is redo.
var midiremote_api = require('midiremote_api_v1')

var deviceDriver = midiremote_api.makeDeviceDriver('Tallavik', 'Tallavik', 'Tallavik')
var midiInput = deviceDriver.mPorts.makeMidiInput()
var midiOutput = deviceDriver.mPorts.makeMidiOutput()
deviceDriver.makeDetectionUnit().detectPortPair(midiInput, midiOutput)
    .expectInputNameEquals('Tallavik')
    .expectOutputNameEquals('Tallavik')

var PARAMETER_COUNT = 128
var page = deviceDriver.mMapping.makePage('Tallavik')
var parameterZone = page.mHostAccess.mTrackSelection.mMixerChannel.mInsertAndStripEffects
    .makeInsertEffectViewer('Focused plug-in').followPluginWindowInFocus().mParameterBankZone
var parameters = []
for (var i = 0; i < PARAMETER_COUNT; i++) {
    var value = deviceDriver.mSurface.makeCustomValueVariable('Parameter ' + i)
    page.makeValueBinding(value, parameterZone.makeParameterValue())
    parameters.push(value)
}

var undo = deviceDriver.mSurface.makeCustomValueVariable('Undo')
var redo = deviceDriver.mSurface.makeCustomValueVariable('Redo')
page.makeCommandBinding(undo, 'Edit', 'Undo')
page.makeCommandBinding(redo, 'Edit', 'Redo')

midiInput.mOnSysex = function (activeDevice, message) {
    var header = message[1]
    var text = ''
    for (var i = 2; i < message.length - 1; i++) {
        text += String.fromCharCode(message[i])
    }

    if (header === 0x30) {
        var fields = text.split('|')
        var index = parseInt(fields[fields.length - 2], 10)
        if (index >= 0 && index < PARAMETER_COUNT) {
            parameters[index].setProcessValue(activeDevice, parseFloat(fields[fields.length - 1]))
        }
    } else if (header === 0x1C) {
        undo.setProcessValue(activeDevice, 1)
    } else if (header === 0x1D) {
        redo.setProcessValue(activeDevice, 1)
    }
}
