/*
 * Answers one question: is a given parameter of a given plugin a known on/off switch? It does this
 * by looking the pair up in a fixed, hand-written table. The table starts as an ordinary
 * dictionary of string arrays and is converted once, when the type is first used, into a frozen
 * dictionary of frozen sets. Both levels use the same ordinal, case-ignoring comparer. IsSwitch is
 * the only lookup path and guards against missing names before it touches the table. Entries hands
 * out the same table read-only for callers that need to enumerate it, so both members always agree
 * on contents and matching rules.
 */
using System.Collections.Frozen;

namespace IxleNor.Core.Daw.Cubase;

/// <summary>
/// Static lookup of parameters known to be on/off switches, keyed by plugin
/// name. Both plugin names and parameter names are compared case-insensitively.
/// </summary>
public static class CubaseSwitchParameterFilter
{
    /// <summary>
    /// The table is built in two stages. First a mutable Dictionary is filled through indexer
    /// assignments, so a plugin key written twice, even with different casing, keeps only its last
    /// list instead of throwing. Then ToFrozenDictionary turns each string array into a FrozenSet,
    /// and any repeated parameter names in one list collapse to one entry. The result cannot be
    /// changed after construction, so adding a plugin or parameter means editing this initializer.
    /// Matching ignores case only, not spaces or punctuation: "Auto Gain" and "AutoGain" under the
    /// saturation entry are two separate names, and " Bypass" with a leading space matches neither.
    /// </summary>
    private static readonly FrozenDictionary<string, FrozenSet<string>> SwitchesByPlugin =
        new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["AmpSimulator"] = ["Bypass"],
            ["anymix Pro"] =
            [
                "Bypass", "DD EQ relating to group", "DD Loudness relating to group", "Input swap",
                "LFE LP enable", "Link angle and rotation", "Upmix enable", "Upmix Matrix"
            ],
            ["AutoFilter"] = ["Bypass", "Gate", "Mod Mode", "Randomize"],
            ["AutoPan"] = ["Bypass", "Cont.", "Link", "OneShot", "Pulse", "RandomOneShot", "Sine", "Square", "TempoSync", "Tri"],
            ["Bass Manager"] =
            [
                "Bypass", "Lfe2Center Add", "Lfe2LR Add", "Lfe2LR On", "Lfe2Main On", "Lfe2Main10dB", "Main2SW On",
                "SW Mute", "SW Solo", "SW10dB", "SWHC On", "SWLC On"
            ],
            ["Bitcrusher"] = ["Bypass"],
            ["Black Valve"] = ["Bypass", "Gain Red Reset"],
            ["Brickwall Limiter"] = ["Auto Release", "Bypass", "DIC", "Gain Red Reset", "Link", "Oversample"],
            ["Chopper"] = ["Bypass", "MonoStereo", "Sync"],
            ["Chorus"] = ["Bypass", "Shape", "TempoSync"],
            ["Cloner"] = ["Bypass", "Natural", "StaticDelay", "StaticDetune"],
            ["Compressor"] = ["Auto Release", "AutoMakeUp", "Bypass", "Gain Red Reset", "High Ratio", "Live", "SoftKnee"],
            ["DaTube"] = ["Bypass"],
            ["DeEsser"] = ["Bypass", "Gain Red Reset", "Live", "SCMonitor", "SCOn"],
            ["Distortion"] = ["Bypass", "Oversample"],
            ["Distroyer"] = ["Bypass", "DC-Filter", "Oversample"],
            ["DJ-Eq"] = ["Bypass", "HiCut", "LoCut", "MidCut"],
            ["Doppler"] =
            [
                "AllPositionsSet", "Bypass", "End", "Locate", "Middle", "OnOff", "PanOnOff", "Reset", "ResetScene",
                "RightToLeft", "SetEnd", "SetListener", "SetStart", "SetTransition", "Start", "Transport"
            ],
            ["DualFilter"] = ["Bypass"],
            ["EnvelopeShaper"] = ["Bypass"],
            ["EQ"] =
            [
                "Bypass", "EQ 1 On", "EQ 2 On", "EQ 2 Type", "EQ 3 On", "EQ 3 Type", "EQ 4 On",
                "Invert1", "Invert2", "Invert3", "Invert4", "InvertAll", "Reset", "Show Spectrum"
            ],
            ["EQ-M5"] = ["Bypass"],
            ["EQ-P1A"] = ["Bypass"],
            ["Expander"] = ["Auto Rise", "Bypass", "Gain Red Reset", "Live", "SoftKnee"],
            ["Flanger"] = ["Bypass", "Mod Mode", "Shape", "TempoSync"],
            ["Frequency"] =
            [
                "2ChSpectrum", "AutoListen", "Bar Graph", "BarGraph", "Bypass", "DrawEQ", "DrawEQFilled",
                "Dynamic1", "Dynamic2", "Dynamic3", "Dynamic4", "Dynamic5", "Dynamic6", "Dynamic7", "Dynamic8",
                "EQ1On", "EQ1OnCh2", "EQ2On", "EQ2OnCh2", "EQ3On", "EQ3OnCh2", "EQ4On", "EQ4OnCh2", "EQ5On", "EQ5OnCh2",
                "EQ6On", "EQ6OnCh2", "EQ7On", "EQ7OnCh2", "EQ8On", "EQ8OnCh2", "EQBypass", "Filled",
                "Invert1", "Invert1Ch2", "Invert2", "Invert2Ch2", "Invert3", "Invert3Ch2",
                "Invert4", "Invert4Ch2", "Invert5", "Invert5Ch2", "Invert6", "Invert6Ch2",
                "Invert7", "Invert7Ch2", "Invert8", "Invert8Ch2", "LinPhase1", "LinPhase2", "LinPhase3", "LinPhase4", "LinPhase5", "LinPhase6", "LinPhase7", "LinPhase8",
                "Peak Hold", "PHOn", "Piano", "Reset",
                "SCAuto1", "SCAuto2", "SCAuto3", "SCAuto4", "SCAuto5", "SCAuto6", "SCAuto7", "SCAuto8",
                "SCFilterAutoCh1", "SCFilterAutoCh2", "SCFilterAutoCh3", "SCFilterAutoCh4", "SCFilterAutoCh5", "SCFilterAutoCh6", "SCFilterAutoCh7", "SCFilterAutoCh8",
                "SCListen1", "SCListen2", "SCListen3", "SCListen4", "SCListen5", "SCListen6", "SCListen7", "SCListen8",
                "SCMonitor1", "SCMonitor2", "SCMonitor3", "SCMonitor4", "SCMonitor5", "SCMonitor6", "SCMonitor7", "SCMonitor8",
                "SCOn1", "SCOn2", "SCOn3", "SCOn4", "SCOn5", "SCOn6", "SCOn7", "SCOn8",
                "Show Curve", "Show Keyboard", "Show Spectrum", "SingleBandView", "Two Channels"
            ],
            ["FX Modulator"] =
            [
                "BitCrusherBeats", "BitCrusherBeats2", "BitCrusherBypass", "BitCrusherFilterBankOn", "BitCrusherFilterBankSolo", "BitCrusherMidiMode", "BitCrusherMidiOn", "BitCrusherPhaseSync", "BitCrusherPhaseSync2", "BitCrusherSCFilterOn", "BitCrusherSCListen", "BitCrusherSCMode", "BitCrusherSCOn",
                "Bypass", "BypFx",
                "ChorusBeats", "ChorusBypass", "ChorusFilterBankOn", "ChorusFilterBankSolo", "ChorusMidiMode", "ChorusMidiOn", "ChorusPhaseSync", "ChorusSCFilterOn", "ChorusSCListen", "ChorusSCMode", "ChorusSCOn",
                "CompBeats", "CompFilterBankOn", "CompFilterBankSolo", "CompMidiMode", "CompMidiOn", "CompPhaseSync", "CompressorBypass", "CompSCFilterOn", "CompSCListen", "CompSCMode", "CompSCOn",
                "EraseMod",
                "FilterBeats1", "FilterBeats2", "FilterBypass", "FilterFilterBankOn", "FilterFilterBankSolo", "FilterMidiOn", "FilterPhaseSync1", "FilterPhaseSync2", "FilterSCFilterOn", "FilterSCListen", "FilterSCMode", "FilterSCOn",
                "FlangerBeats", "FlangerBypass", "FlangerFilterBankOn", "FlangerFilterBankSolo", "FlangerMidiMode", "FlangerMidiOn", "FlangerPhaseSync", "FlangerSCFilterOn", "FlangerSCListen", "FlangerSCMode", "FlangerSCOn",
                "FreqShifterBeats1", "FreqShifterBeats2", "FreqShifterBypass", "FreqShifterFilterBankOn", "FreqShifterFilterBankSolo", "FreqShifterMidiOn", "FreqShifterPhaseSync1", "FreqShifterPhaseSync2", "FreqShifterSCFilterOn", "FreqShifterSCListen", "FreqShifterSCMode", "FreqShifterSCOn", "FreqShiftMidiMode",
                "LockBanks",
                "MultiModBeats1", "MultiModBeats2", "MultiModBeats3", "MultiModFilterBankOn", "MultiModFilterBankSolo", "MultiModMidiMode", "MultiModMidiOn", "MultiModPhaseSync1", "MultiModPhaseSync2", "MultiModPhaseSync3", "MultiModSCFilterOn", "MultiModSCListen", "MultiModSCMode", "MultiModSCOn",
                "OverdriveBeats", "OverdriveBypass", "OverdriveFilterBankOn", "OverdriveFilterBankSolo", "OverdriveMidiMode", "OverdriveMidiOn", "OverdrivePhaseSync", "OverdriveSCFilterOn", "OverdriveSCListen", "OverdriveSCMode", "OverdriveSCOn",
                "PanBeats", "PanBypass", "PanFilterBankOn", "PanFilterBankSolo", "PanMidiMode", "PanMidiOn", "PanPhaseSync", "PanSCFilterOn", "PanSCListen", "PanSCMode", "PanSCOn",
                "PitchBeats1", "PitchBeats2", "PitchBypass", "PitchFilterBankOn", "PitchFilterBankSolo", "PitchMidiMode", "PitchMidiOn", "PitchPhaseSync1", "PitchPhaseSync2", "PitchPreserve", "PitchSCFilterOn", "PitchSCListen", "PitchSCMode", "PitchSCOn",
                "Randomize",
                "ReverbBeats", "ReverbBypass", "ReverbFilterBankOn", "ReverbFilterBankSolo", "ReverbMidiMode", "ReverbMidiOn", "ReverbPhaseSync", "ReverbSCFilterOn", "ReverbSCListen", "ReverbSCMode", "ReverbSCOn",
                "ShowBitCrusherModParam", "ShowEffects", "ShowFilterModParam", "ShowFreqShifterModParam", "ShowPitchModParam", "ShowTriggerParams",
                "Spectrum", "TimePhaseSync",
                "TimeShifterBeats", "TimeShifterBypass", "TimeShifterFilterBankOn", "TimeShifterFilterBankSolo", "TimeShifterMidiMode", "TimeShifterMidiOn", "TimeShifterSCFilterOn", "TimeShifterSCListen", "TimeShifterSCMode", "TimeShifterSCOn",
                "VibratoBypass",
                "VolumeBeats", "VolumeBypass", "VolumeFilterBankOn", "VolumeFilterBankSolo", "VolumeMidiMode", "VolumeMidiOn", "VolumePhaseSync", "VolumeSCFilterOn", "VolumeSCListen", "VolumeSCMode", "VolumeSCOn",
                "WidthBeats", "WidthBypass", "WidthColourOn", "WidthDelayOn", "WidthFilterBankOn", "WidthFilterBankSolo", "WidthMidiMode", "WidthMidiOn", "WidthMonoIn", "WidthMonoOut", "WidthPhaseSync", "WidthSCFilterOn", "WidthSCListen", "WidthSCMode", "WidthSCOn"
            ],
            ["Gate"] = ["Bypass", "Auto Release", "Live", "SCMonitor", "SCOn", "Show-SC"],
            ["GEQ-10"] = ["Bypass", "Flat", "Invert"],
            ["GEQ-30"] = ["Bypass", "Flat", "Invert"],
            ["Grungelizer"] = ["Bypass", "AC Freq."],
            ["Imager"] = ["Bypass", "Img1On", "Img2On", "Img3On", "Img4On", "Live", "PhaseSope"],
            ["Limiter"] = ["Auto Release", "Bypass", "Gain Red Reset"],
            ["Lin Dither"] = ["Autoblack", "Bypass", "Noise Shaping"],
            ["Magneto II"] = ["Bypass", "Dual", "OverSampling", "Sat-On", "Solo", "VU-Out"],
            ["MatrixDecoder"] = ["Bypass", "Steering"],
            ["MatrixEncoder"] = ["Bypass"],
            ["Maximizer"] = ["Bypass", "Gain Red Reset", "Modern Mode", "SoftClipper"],
            ["Metalizer"] = ["Bypass", "Enable Speed", "MonoStereo", "Sync"],
            ["MidiGate"] = ["Bypass", "Mode"],
            ["Mix6To2"] = ["Bypass", "LFE Added Gain", "Link", "Link 1", "Link 2", "Link 3", "Link 4", "Link 5", "Link 6", "Master Link", "Normalize"],
            ["Mix8To2"] = ["Bypass", "LFE Added Gain", "Link 1", "Link 2", "Link 3", "Link 4", "Link 5", "Link 6", "Link 7", "Link 8", "Master Link", "Normalize"],
            ["MixConvert V6"] =
            [
                "Bfc Input Solo", "Bfc Output Solo", "Bfl Input Solo", "Bfl Output Solo", "Bfr Input Solo", "Bfr Output Solo",
                "Bypass", "C Input Solo", "C Output Solo", "Cs Input Solo", "Cs Output Solo", "L Input Solo", "L Output Solo",
                "Lc Input Solo", "Lc Output Solo", "Lcs Input Solo", "Lcs Output Solo", "Lfe Input Solo", "Lfe Output Solo",
                "Lfe2 Input Solo", "Lfe2 Output Solo", "Ls Input Solo", "Ls Output Solo", "Lt/Rt Matrix Encoding",
                "R Input Solo", "R Output Solo", "Rc Input Solo", "Rc Output Solo", "Rcs Input Solo", "Rcs Output Solo",
                "Reset Input Solo", "Reset Output Solo", "Rs Input Solo", "Rs Output Solo", "Sl Input Solo", "Sl Output Solo",
                "Solo All Input Side Channels", "Solo To Center", "Sr Input Solo", "Sr Output Solo",
                "Tc Input Solo", "Tc Output Solo", "Tfc Input Solo", "Tfc Output Solo", "Tfl Input Solo", "Tfl Output Solo",
                "Tfr Input Solo", "Tfr Output Solo", "Trc Input Solo", "Trc Output Solo", "Trl Input Solo", "Trl Output Solo",
                "Trr Input Solo", "Trr Output Solo", "Tsl Input Solo", "Tsl Output Solo", "Tsr Input Solo", "Tsr Output Solo"
            ],
            ["MixerDelay"] = ["Bypass"],
            ["ModMachine"] = ["Bypass", "FreqLFO", "Nudge Tape", "Pos", "QLFO", "SyncModDelay", "TempoSync", "TempoSyncLfo1", "TempoSyncLfo2"],
            ["MonoDelay"] = ["Bypass", "FilterHOn", "FilterLOn", "TempoSync"],
            ["MonoToStereo"] = ["Bypass", "Mono Out"],
            ["MorphFilter"] = ["Bypass"],
            ["MultibandCompressor"] =
            [
                "Auto1", "Auto2", "Auto3", "Auto4", "Byp1", "Byp2", "Byp3", "Byp4", "Bypass",
                "Gain Red Reset 1", "Gain Red Reset 2", "Gain Red Reset 3", "Gain Red Reset 4", "Live",
                "SCMonitor1", "SCMonitor2", "SCMonitor3", "SCMonitor4", "SCOn1", "SCOn2", "SCOn3", "SCOn4", "Show-SC"
            ],
            ["MultibandEnvelopeShaper"] = ["Byp1", "Byp2", "Byp3", "Byp4", "Bypass",
                                           "Gain Red Reset 1", "Gain Red Reset 2", "Gain Red Reset 3", "Gain Red Reset 4", "Live"],
            ["MultibandExpander"] =
            [
                "Auto Release", "Auto Rise1", "Auto Rise2", "Auto Rise3", "Auto Rise4",
                "Byp1", "Byp2", "Byp3", "Byp4", "Bypass", "Gain Red Reset", "Gain Red Reset 1", "Gain Red Reset 2",
                "Gain Red Reset 3", "Gain Red Reset 4", "Live", "SCListen1", "SCListen2", "SCListen3", "SCListen4",
                "SCMonitor1", "SCMonitor2", "SCMonitor3", "SCMonitor4", "SCOn1", "SCOn2", "SCOn3", "SCOn4", "Show-SC"
            ],
            ["MultiTap Delay"] =
            [
                "AutoPanBypassLoop", "AutoPanBypassPost", "AutoPanBypassTap", "AutoPanLinkLoop", "AutoPanLinkPost",
                "AutoPanLinkTap1", "AutoPanLinkTap2", "AutoPanLinkTap3", "AutoPanLinkTap4", "AutoPanLinkTap5", "AutoPanLinkTap6", "AutoPanLinkTap7", "AutoPanLinkTap8",
                "AutoPanOnLoop", "AutoPanOnPost",
                "AutoPanOnTap1", "AutoPanOnTap2", "AutoPanOnTap3", "AutoPanOnTap4", "AutoPanOnTap5", "AutoPanOnTap6", "AutoPanOnTap7", "AutoPanOnTap8",
                "AutoPanTempoSyncLoop", "AutoPanTempoSyncPost", "AutoPanTempoSyncTap1", "AutoPanTempoSyncTap2", "AutoPanTempoSyncTap3", "AutoPanTempoSyncTap4", "AutoPanTempoSyncTap5", "AutoPanTempoSyncTap6", "AutoPanTempoSyncTap7", "AutoPanTempoSyncTap8",
                "BitCrusherBypassLoop", "BitCrusherBypassPost", "BitCrusherBypassTap", "BitCrusherOnLoop", "BitCrusherOnPost",
                "BitCrusherOnTap1", "BitCrusherOnTap2", "BitCrusherOnTap3", "BitCrusherOnTap4", "BitCrusherOnTap5", "BitCrusherOnTap6", "BitCrusherOnTap7", "BitCrusherOnTap8", "Bypass",
                "BypFxLoop", "BypFxPost", "BypFxTap",
                "ChorusBypassLoop", "ChorusBypassPost", "ChorusBypassTap", "ChorusOnLoop", "ChorusOnPost",
                "ChorusOnTap1", "ChorusOnTap2", "ChorusOnTap3", "ChorusOnTap4", "ChorusOnTap5", "ChorusOnTap6", "ChorusOnTap7", "ChorusOnTap8",
                "ChorusTempoSyncLoop", "ChorusTempoSyncPost", "ChorusTempoSyncTap1", "ChorusTempoSyncTap2", "ChorusTempoSyncTap3", "ChorusTempoSyncTap4", "ChorusTempoSyncTap5", "ChorusTempoSyncTap6", "ChorusTempoSyncTap7", "ChorusTempoSyncTap8",
                "CompOnLoop", "CompOnPost", "Custom2",
                "DelayBypassLoop", "DelayBypassPost", "DelayBypassTap", "DelayOnLoop", "DelayOnPost",
                "DelayOnTap1", "DelayOnTap2", "DelayOnTap3", "DelayOnTap4", "DelayOnTap5", "DelayOnTap6", "DelayOnTap7", "DelayOnTap8",
                "DelayTempoSyncLoop", "DelayTempoSyncPost", "DelayTempoSyncTap1", "DelayTempoSyncTap2", "DelayTempoSyncTap3", "DelayTempoSyncTap4", "DelayTempoSyncTap5", "DelayTempoSyncTap6", "DelayTempoSyncTap7", "DelayTempoSyncTap8",
                "DIDriverBypassLoop",
                "EnvFiltDownLoop", "EnvFiltDownPost", "EnvFiltDownTap1", "EnvFiltDownTap2", "EnvFiltDownTap3", "EnvFiltDownTap4", "EnvFiltDownTap5", "EnvFiltDownTap6", "EnvFiltDownTap7", "EnvFiltDownTap8",
                "EnvFilterBypassLoop", "EnvFilterBypassPost", "EnvFilterBypassTap", "EnvFiltOnLoop", "EnvFiltOnPost", "EnvFiltOnTap1", "EnvFiltOnTap2", "EnvFiltOnTap3", "EnvFiltOnTap4", "EnvFiltOnTap5", "EnvFiltOnTap6", "EnvFiltOnTap7", "EnvFiltOnTap8",
                "EqOnLoop", "EqOnPost", "EraseDelayLine",
                "FilterBypassLoop", "FilterBypassPost", "FilterBypassTap",
                "FilterLFOOnLoop", "FilterLFOOnPost", "FilterLFOOnTap1", "FilterLFOOnTap2", "FilterLFOOnTap3", "FilterLFOOnTap4", "FilterLFOOnTap5", "FilterLFOOnTap6", "FilterLFOOnTap7", "FilterLFOOnTap8",
                "FilterOnLoop", "FilterOnPost", "FilterOnTap1", "FilterOnTap2", "FilterOnTap3", "FilterOnTap4", "FilterOnTap5", "FilterOnTap6", "FilterOnTap7", "FilterOnTap8",
                "FilterTempoSyncLoop", "FilterTempoSyncPost", "FilterTempoSyncTap1", "FilterTempoSyncTap2", "FilterTempoSyncTap3", "FilterTempoSyncTap4", "FilterTempoSyncTap5", "FilterTempoSyncTap6", "FilterTempoSyncTap7", "FilterTempoSyncTap8",
                "FlangerBypassLoop", "FlangerBypassPost", "FlangerBypassTap",
                "FlangerOnLoop", "FlangerOnPost", "FlangerOnTap1", "FlangerOnTap2", "FlangerOnTap3", "FlangerOnTap4", "FlangerOnTap5", "FlangerOnTap6", "FlangerOnTap7", "FlangerOnTap8",
                "FlangerTempoSyncLoop", "FlangerTempoSyncPost", "FlangerTempoSyncTap1", "FlangerTempoSyncTap2", "FlangerTempoSyncTap3", "FlangerTempoSyncTap4", "FlangerTempoSyncTap5", "FlangerTempoSyncTap6", "FlangerTempoSyncTap7", "FlangerTempoSyncTap8",
                "FreqShifterOnLoop", "FreqShifterOnPost", "FreqShifterOnTap1", "FreqShifterOnTap2", "FreqShifterOnTap3", "FreqShifterOnTap4", "FreqShifterOnTap5", "FreqShifterOnTap6", "FreqShifterOnTap7", "FreqShifterOnTap8",
                "FrequencyShifterBypassLoop", "FrequencyShifterBypassPost", "FrequencyShifterBypassTap", "GateBypassLoop", "GateBypassPost", "GateBypassTap", "GateOnLoop", "GateOnPost", "GateOnTap1", "GateOnTap2", "GateOnTap3", "GateOnTap4", "GateOnTap5", "GateOnTap6", "GateOnTap7", "GateOnTap8", "InputArr",
                "LinkTaps",
                "ModExtreme",
                "OctaverBypassPost", "OctaverBypassTap",
                "OverdriveBypassLoop", "OverdriveBypassPost", "OverdriveBypassTap", "OverdriveOnLoop", "OverdriveOnPost",
                "OverdriveOnTap1", "OverdriveOnTap2", "OverdriveOnTap3", "OverdriveOnTap4", "OverdriveOnTap5", "OverdriveOnTap6", "OverdriveOnTap7", "OverdriveOnTap8",
                "ParamLink", "ParamLinkMode",
                "PhaserBypassLoop", "PhaserBypassPost", "PhaserBypassTap", "PhaserOnLoop", "PhaserOnPost",
                "PhaserOnTap1", "PhaserOnTap2", "PhaserOnTap3", "PhaserOnTap4", "PhaserOnTap5", "PhaserOnTap6", "PhaserOnTap7", "PhaserOnTap8",
                "PhaserTempoSyncLoop", "PhaserTempoSyncPost", "PhaserTempoSyncTap1", "PhaserTempoSyncTap2", "PhaserTempoSyncTap3", "PhaserTempoSyncTap4", "PhaserTempoSyncTap5", "PhaserTempoSyncTap6", "PhaserTempoSyncTap7", "PhaserTempoSyncTap8",
                "PitchShifterBypassPost", "PitchShifterBypassTap",
                "PitchShifterOnLoop", "PitchShifterOnPost", "PitchShifterOnTap1", "PitchShifterOnTap2", "PitchShifterOnTap3", "PitchShifterOnTap4", "PitchShifterOnTap5", "PitchShifterOnTap6", "PitchShifterOnTap7", "PitchShifterOnTap8",
                "PitchShifterPreserveLoop", "PitchShifterPreservePost", "PitchShifterPreserveTap1", "PitchShifterPreserveTap2", "PitchShifterPreserveTap3", "PitchShifterPreserveTap4", "PitchShifterPreserveTap5", "PitchShifterPreserveTap6", "PitchShifterPreserveTap7", "PitchShifterPreserveTap8",
                "PitchyShifterBypassLoop", "PlaySample", "Quantize", "RandTaps",
                "ResetDelay", "ResetTaps",
                "ReverbBypassLoop", "ReverbBypassPost", "ReverbBypassTap", "ReverbOnLoop", "ReverbOnPost",
                "ReverbOnTap1", "ReverbOnTap2", "ReverbOnTap3", "ReverbOnTap4", "ReverbOnTap5", "ReverbOnTap6", "ReverbOnTap7", "ReverbOnTap8",
                "RndTimingMode", "ScreamerBypassLoop", "ScreamerBypassPost", "ScreamerBypassTap",
                "StopProcessing", "SuppressFeedback", "SuspendEffect", "TapRhythm", "TapRhythmOn", "TapsOptLevel", "TapsOptNTaps", "TapsOptPan", "TapsOptTime", "TempoSync",
                "VibratoBypassLoop", "VibratoBypassPost", "VibratoBypassTap", "VibratoOnLoop", "VibratoOnPost",
                "VibratoOnTap1", "VibratoOnTap2", "VibratoOnTap3", "VibratoOnTap4", "VibratoOnTap5", "VibratoOnTap6", "VibratoOnTap7", "VibratoOnTap8",
                "VibratoTempoSyncLoop", "VibratoTempoSyncPost", "VibratoTempoSyncTap1", "VibratoTempoSyncTap2", "VibratoTempoSyncTap3", "VibratoTempoSyncTap4", "VibratoTempoSyncTap5", "VibratoTempoSyncTap6", "VibratoTempoSyncTap7", "VibratoTempoSyncTap8"
            ],
            ["Noise Gate"] = ["Auto Release", "Bypass", "Listen", "Live", "SCMonitor", "SCOn"],
            ["Octaver"] = ["Bypass"],
            ["Phaser"] = ["Bypass", "Mod Mode", "TempoSync"],
            ["PingPongDelay"] = ["Bypass", "FilterHOn", "FilterLOn", "TempoSync"],
            ["Pitch Correct"] = ["Bypass", "Formant"],
            ["PitchDriver"] = ["Bypass"],
            ["PitchShifter"] = ["Bypass", "Preserve", "Preserve2", "QuantizeEdit", "QuantizeEdit2", "UnlinkStereo"],
            ["PostFilter"] = ["Bypass", "Invert", "Listen High", "Listen Low", "Listen Notch", "On Notch", "Show Spectrum"],
            ["Quadrafuzz v2"] =
            [
                "Byp1", "Byp2", "Byp3", "Byp4", "Bypass", "CopyScene",
                "DelayFdbDist1", "DelayFdbDist2", "DelayFdbDist3", "DelayFdbDist4",
                "DelayOn1", "DelayOn2", "DelayOn3", "DelayOn4",
                "DelayTempoSync1", "DelayTempoSync2", "DelayTempoSync3", "DelayTempoSync4",
                "Mute1", "Mute2", "Mute3", "Mute4", "SingleBand"
            ],
            ["Raiser"] = ["Bypass", "Compare", "DIC", "FastRel", "Gain Red Reset", "Link", "StationaryCursor"],
            ["Randomizer"] = ["Bypass", "OnOff"],
            ["Renderer for Dolby Atmos"] = ["Hold On Stop", "Loudness Enable", "Mute All", "Mute Beds", "Mute Objects", "Reset Loudness", "Reset On Start"],
            ["REVelation"] = ["Bypass", "ChorEnable", "Lock Mix"],
            ["REVerence"] =
            [
                "AllowFading", "AutoGain", "AutoLevel", "Bypass", "EQOn", "ErasePreset", "HighFilterOn", "IR-Trigger",
                "LowFilterOn", "PeakOn", "Reverse", "Smooth Change", "StorePreset", "Trim"
            ],
            ["RingModulator"] = ["Bypass", "Invert Stereo", "LockR>L"],
            ["RoomWorks"] = ["Bypass", "Export", "Hold", "Rotate", "Send Mode"],
            ["RoomWorks SE"] = ["Bypass"],
            ["Rotary"] = ["Bypass", "Mode"],
            ["Shimmer"] = ["Bypass", "LockMix", "PlaySample", "Randomize", "ResetDelay"],
            ["SMPTEGenerator"] = ["Bypass"],
            ["SoftClipper"] = ["Bypass"],
            ["Squasher"] =
            [
                "BandOn1", "BandOn2", "BandOn3", "Bypass", "ParamLink", "ParamLinkMode",
                "SCFor1", "SCFor2", "SCFor3",
                "SCListen1", "SCListen2", "SCListen3",
                "SCMonitor1", "SCMonitor2", "SCMonitor3",
                "SCOn1", "SCOn2", "SCOn3", "ShowCharacteristics", "ShowDetails", "ShowSC", "ShowSpectrum"
            ],
            ["Standard Compressor"] =
            [
                "Auto Release", "AutoMakeUp", "Bypass", "Gain Red Reset", "High Ratio",
                "Live", "MakeupMode", "SoftKnee"
            ],
            ["Standard Limiter"] = ["Auto Release", "Bypass", "Gain Red Reset"],
            ["StepFilter"] = ["Bypass", "Filter Mode", "Sync Enable"],
            ["StereoDelay"] = ["Bypass", "FilterHOn1", "FilterHOn2", "FilterLOn1", "FilterLOn2", "TempoSync1", "TempoSync2"],
            ["StereoEnhancer"] = ["Bypass", "ColourOn", "DelayOn", "Mono Out"],
            ["StudioChorus"] = ["Bypass", "Shape1", "Shape2", "TempoSync1", "TempoSync2"],
            ["StudioDelay"] = ["Bypass", "PlaySample", "PosDist", "PosMod", "PosPitch", "PosRev", "Randomize", "ResetDelay", "TempoSync"],
            ["StudioEQ"] =
            [
                "AutoGain", "Bypass", "Invert1", "Invert2", "Invert3", "Invert4",
                "On1L", "On2L", "On3L", "On4L", "Reset", "Show Spectrum"
            ],
            ["SuperVision"] =
            [
                "Auto-Pause 1", "Auto-Pause 2", "Auto-Pause 3", "Auto-Pause 4", "Auto-Pause 5", "Auto-Pause 6", "Auto-Pause 7", "Auto-Pause 8", "Auto-Pause 9",
                "Auto-Reset 1", "Auto-Reset 2", "Auto-Reset 3", "Auto-Reset 4", "Auto-Reset 5", "Auto-Reset 6", "Auto-Reset 7", "Auto-Reset 8", "Auto-Reset 9",
                "Light Scheme 1",
                "Pause 1", "Pause 2", "Pause 3", "Pause 4", "Pause 5", "Pause 6", "Pause 7", "Pause 8", "Pause 9", "Pause All 1",
                "Reset 1", "Reset 2", "Reset 3", "Reset 4", "Reset 5", "Reset 6", "Reset 7", "Reset 8", "Reset 9", "Reset All 1",
                "Sample-Accurate Display 1", "Sample-Accurate Display 2", "Sample-Accurate Display 3", "Sample-Accurate Display 4", "Sample-Accurate Display 5", "Sample-Accurate Display 6", "Sample-Accurate Display 7", "Sample-Accurate Display 8", "Sample-Accurate Display 9",
                "Warnings 1", "Warnings 2", "Warnings 3", "Warnings 4", "Warnings 5", "Warnings 6", "Warnings 7", "Warnings 8", "Warnings 9"
            ],
            ["Tape Saturation"] = ["Auto Gain", "AutoGain", "Bypass", "Dual", "OverSampling", "Two Stage Mode"],
            ["TestGenerator"] = ["Bypass"],
            ["ToneBooster"] = ["Bypass", "Mode"],
            ["Tranceformer"] = ["Bypass", "EnableLFO", "MonoStereo", "Sync"],
            ["Tremolo"] = ["Bypass", "TempoSync"],
            ["Tube Compressor"] = ["Auto Release", "Bypass", "Gain Red Reset", "High Ratio", "Limit", "Listen", "SCMonitor", "SCOn"],
            ["Tube Saturation"] = ["Bypass", "OverSampling"],
            ["Tuner"] = ["AnaDig", "Bypass", "Mute", "Reset", "Strobe"],
            ["UltraShaper"] =
            [
                "Bypass", "ClipEnable", "Enable", "EQ-enable", "EQPostClip", "FastAttack", "FastRelease",
                "GainRedReset", "Mode", "ResetVuIn", "ResetVuOut",
                "SCFilter-Enable", "SCFilter-Monitor", "Show-Charact", "Show-SC", "TransientEnable"
            ],
            ["Underwater"] = ["Bypass", "Randomize", "Resample"],
            ["Vibrato"] = ["Bypass", "TempoSync"],
            ["VintageCompressor"] = ["Attack Mode", "Auto Release", "Bypass", "Gain Red Reset"],
            ["VocalChain"] =
            [
                "Bypass", "Comp1On", "Comp1Parallel", "Comp1SCFilterOn", "Comp1SCListen", "Comp2On", "Comp2Parallel",
                "Comp2SCFilterOn", "Comp2SCListen", "CutFilterOn",
                "DeEsser1Diff", "DeEsser1GainRedReset", "DeEsser1Listen", "DeEsser1On", "DeEsser1SCFilterOn", "DeEsser1SCListen",
                "DeEsser2Diff", "DeEsser2GainRedReset", "DeEsser2Listen", "DeEsser2On", "DeEsser2SCFilterOn", "DeEsser2SCListen",
                "DelayFBOn", "DelayFBSolo", "DelayOn", "DelayTempoSync", "DelayToReverb",
                "DynFilt1GainRedReset1", "DynFilt1GainRedReset2", "DynFilt1On",
                "DynFilt1SCFilterOn1", "DynFilt1SCFilterOn2", "DynFilt1SCListen1", "DynFilt1SCListen2",
                "DynFilt2GainRedReset", "DynFilt2On", "DynFilt2SCFilterOn", "DynFilt2SCListen",
                "EQ1On", "EQ2On", "ExciterOn",
                "GainRedResetComp1", "GainRedResetComp2",
                "GateGainRedReset", "GateOn", "GateSCFilterOn", "GateSCListen", "ImagerOn",
                "PitchOn", "PitchOptions",
                "ReverbFBOn", "ReverbFBSolo", "ReverbOn", "ReverbTempoSync", "ReverbToDelay",
                "SaturatorFBOn", "SaturatorFBSolo", "SaturatorOn"
            ],
            ["Vocoder"] = ["Bypass", "Mode"],
            ["VoiceDesigner"] = ["Bypass", "FXOn", "Mode", "MorphOn", "Preserve", "RobotOn", "SwapInputs"],
            ["VoxComp"] = ["Bypass", "Gain Red Reset", "Live"],
            ["VST Amp Rack"] =
            [
                "Bypass", "ChorusPostOn", "ChorusPostTempoSync", "ChorusPreOn", "ChorusPreTempoSync", "CompPostOn",
                "CompPreOn", "DelayPostOn", "DelayPostTempoSync", "DelayPreOn", "DelayPreTempoSync", "EQOn",
                "EqPostOn", "EqPreOn", "FlangerPostOn", "FlangerPostTempoSync", "FlangerPreOn", "FlangerPreTempoSync",
                "FuzzPostOn", "FuzzPreOn", "GatePostOn", "GatePreOn", "HighFilterOn", "LimiterOn", "LimiterPreOn",
                "LinkSpeaker", "LowFilterOn", "MasterOn", "MaximizerOn", "MaximizerPreOn", "OctaverPostOn", "OctaverPreOn",
                "OvdrivePostOn", "OvdrivePreOn", "PeakOn", "PhaserPostOn", "PhaserPostTempoSync", "PhaserPreOn",
                "PhaserPreTempoSync", "ProcessStereo", "ReverbPostOn", "ReverbPreOn", "Stereo Configuration", "Strobe",
                "TDDuckPostOn", "TDDuckPostTempoSync", "TDDuckPreOn", "TDDuckPreTempoSync", "TDelayPostOn",
                "TDelayPostTempoSync", "TDelayPreOn", "TDelayPreTempoSync", "TremoloPostOn", "TremoloPostTempoSync",
                "TremoloPreOn", "TremoloPreTempoSync", "Tuner", "VolumePostOn", "VolumePreOn", "WahWahPostOn", "WahWahPreOn"
            ],
            ["VST Bass Amp"] =
            [
                "Bypass", "ChorusPostOn", "ChorusPostTempoSync", "ChorusPreOn", "ChorusPreTempoSync", "CompMBPostOn",
                "CompMBPreOn", "CompPostOn", "CompPreOn", "Custom1", "Custom2", "DelayPostOn", "DelayPostTempoSync",
                "DelayPreOn", "DelayPreTempoSync", "DIDriverPostOn", "DIDriverPreOn", "EnhancerPostOn", "EnhancerPreOn",
                "EnvFiltPostOn", "EnvFiltPreOn", "EQOn", "EqPostOn", "EqPreOn", "FlangerPostOn", "FlangerPostTempoSync",
                "FlangerPreOn", "FlangerPreTempoSync", "GatePostOn", "GatePreOn", "GEQPostFlat", "GEQPostOn", "GEQPreFlat",
                "GEQPreOn", "HighFilterOn", "LimiterOn", "LimiterPreOn", "LinkSpeaker", "LowFilterOn", "MagnetoPostOn",
                "MagnetoPreOn", "MasterOn", "MaximizerOn", "MaximizerPreOn", "OctaverPostOn", "OctaverPreOn", "OvdrivePostOn",
                "OvdrivePreOn", "PeakOn", "PhaserPostOn", "PhaserPostTempoSync", "PhaserPreOn", "PhaserPreTempoSync",
                "ProcessStereo", "ReverbPostOn", "ReverbPreOn", "Stereo Configuration", "Strobe", "TDDuckPostOn",
                "TDDuckPostTempoSync", "TDDuckPreOn", "TDDuckPreTempoSync", "Tuner", "VolumePostOn", "VolumePreOn",
                "WahWahPostOn", "WahWahPreOn"
            ],
            ["VST MultiPanner"] =
            [
                "Bfc Output Solo", "Bfl Output Solo", "Bfr Output Solo", "Bypass", "C Output Solo", "Center Channel On/Off",
                "Center Output Channel Solo", "Center Surround Output Channel Solo", "Counter Shot", "Cs Output Solo",
                "Elevation On/Off", "L Output Solo", "Lc Output Solo", "Lcs Output Solo", "Left Center Output Channel Solo",
                "Left Center Surround Output Channel Solo", "Left Channel On/Off", "Left Output Channel Solo",
                "Left Surround Channel On/Off", "Left Surround Output Channel Solo", "Lfe Output Channel Solo",
                "Lfe Output Solo", "Lfe2 Output Solo", "Ls Output Solo", "Overview Mode", "R Output Solo", "Rc Output Solo",
                "Rcs Output Solo", "Reset", "Resize", "Right Center Output Channel Solo", "Right Center Surround Output Channel Solo",
                "Right Channel On/Off", "Right Output Channel Solo", "Right Surround Channel On/Off",
                "Right Surround Output Channel Solo", "Rs Output Solo", "Show Display true is normal",
                "Show/Hide Extended Display", "Side Left Channel On/Off", "Side Left Output Channel Solo",
                "Side Right Channel On/Off", "Side Right Output Channel Solo", "Sl Output Solo", "Sr Output Solo",
                "Tc Output Solo", "Tfc Output Solo", "Tfl Output Solo", "Tfr Output Solo", "Top Center Channel On/Off",
                "Top Front Center Channel On/Off", "Top Front Center Output Channel Solo", "Top Front Left Channel On/Off",
                "Top Front Left Output Channel Solo", "Top Front Right Channel On/Off", "Top Front Right Output Channel Solo",
                "Top Middle Channel On/Off", "Top Middle Output Channel Solo", "Top Rear Center Output Channel Solo",
                "Top Rear Left Channel On/Off", "Top Rear Left Output Channel Solo", "Top Rear Right Channel On/Off",
                "Top Rear Right Output Channel Solo", "Top Side Left Output Channel Solo", "Top Side Right Output Channel Solo",
                "Trc Output Solo", "Trl Output Solo", "Trr Output Solo", "Tsl Output Solo", "Tsr Output Solo",
                "Unlock Rotation Around Center Start Position"
            ],
            ["VSTDynamics"] =
            [
                "Auto Release", "AutoMakeUp", "Bypass", "Compressor On", "Filter On", "Gain Red Reset",
                "Gain Red Reset Comp", "Gain Red Reset Lim", "Gate On", "Limiter On", "Listen On", "Live On", "SoftClipper On"
            ],
            ["WahWah"] = ["Bypass", "Slope"]
        }.ToFrozenDictionary(pair => pair.Key, pair => pair.Value.ToFrozenSet(StringComparer.OrdinalIgnoreCase),
            StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns true only when three things hold: both names are non-empty, the plugin name is a key
    /// in the table, and that plugin's set contains the parameter name. Casing is ignored in both
    /// lookups. A false result means the pair is not listed here, not that the parameter is proven
    /// to be continuous. An unlisted plugin returns false for every parameter, including "Bypass".
    /// That name is not treated as universal, and some entries, such as the "SuperVision" one, do
    /// not list it at all.
    /// </summary>
    public static bool IsSwitch(string pluginName, string parameterName)
    {
        // A null plugin name would make the dictionary lookup below throw, so null is rejected
        // here and simply reported as "not a switch". Empty strings are also turned away early,
        // although no key in the table is empty. A whitespace-only name such as "  " is not caught
        // here; it passes on and falls through to false because no key or parameter consists of
        // whitespace.
        if (string.IsNullOrEmpty(pluginName) || string.IsNullOrEmpty(parameterName))
        {
            // Null or empty input yields false rather than an exception. Callers can therefore
            // pass raw names straight from parsed data without checking them first.
            return false;
        }

        // The && short-circuits, so the set is read only when the plugin key was found. Worked
        // example: ("tremolo", "temposync") finds the "Tremolo" key despite the casing, and its
        // set holds "TempoSync", so the result is true. ("Tremolo", "Depth") finds the key but not
        // the parameter, so the result is false. ("Tremolo", "Tempo Sync") is also false, because
        // the space makes it a different ordinal string.
        return SwitchesByPlugin.TryGetValue(pluginName, out var switches) && switches.Contains(parameterName);
    }

    /// <summary>
    /// Exposes the same frozen table that IsSwitch reads, not a separate copy. Enumerating it
    /// therefore shows exactly the pairs that IsSwitch accepts. Because the dictionary and its sets
    /// are frozen, callers cannot add or remove entries through this property. TryGetValue and
    /// Contains calls made on it use the same case-ignoring ordinal comparers as IsSwitch. A null
    /// key passed straight to this dictionary is not guarded the way IsSwitch guards it.
    /// </summary>
    public static FrozenDictionary<string, FrozenSet<string>> Entries => SwitchesByPlugin;
}
