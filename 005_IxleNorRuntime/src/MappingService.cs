/*
 * Translates between a hardware controller and a DAW. Knob, switch, touch and navigation events
 * become parameter changes, undo, redo or bypass commands, or page and selector changes. DAW
 * feedback messages update the current profile's parameter mappings and push the affected ones,
 * with LED and selector states, back to the device. A PluginInfo message loads the plugin and
 * profile through the profile service, later parameter messages fill or update mappings, and
 * PluginInfoDone builds pages and sends the page. Mappings are found by index (Id minus 1) for
 * most DAWs and by name under Cubase, and Id -1 means bypass.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using IxleNor.Core.Controls;
using IxleNor.Core.Data;
using IxleNor.Core.Daw;
using IxleNor.Core.Devices;
using IxleNor.Core.Logging;
using IxleNor.Core.Mapping;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;
using IxleNor.Core.Settings;
using IxleNor.Runtime.Helpers;

namespace IxleNor.Runtime;

public class MappingService : IMappingService
{
    // ================ CORE DEPENDENCIES ================

    private readonly ILoggerService _logger;
    /// <summary>
    /// Tag passed with every log call from this class.
    /// </summary>
    private const string LoggerPrefix = "MAPPING";

    /// <summary>
    /// Profile loading, caching and saving go through this service; this class keeps its own
    /// references to the plugin and profile it returns.
    /// </summary>
    private readonly IPluginProfileService _pluginProfileService;
    private readonly IDeviceCommunicationService _deviceCommunicationService;
    private readonly IDawService _dawService;
    private readonly ISettingsService _settingsService;
    private readonly IProfileRepository _profileRepository;

    // ================ STATE ================

    private Plugin? _currentPlugin;
    /// <summary>
    /// Profile whose pages and mappings are changed in place by DAW feedback. It is read from the
    /// profile service at construction, replaced by SetCurrentPlugin, UpdateMappingForProfileAsync
    /// and UpdateProfileData, and cleared on DAW disconnect.
    /// </summary>
    private Profile? _currentProfile;
    /// <summary>
    /// Last PluginInfo payload; its TrackIndex and PluginIndex address every parameter change sent
    /// to the DAW, with 0 used for both when it is null.
    /// </summary>
    private DeviceInfo? _currentDeviceInfo;
    /// <summary>
    /// Created only under Cubase when a PluginInfo message arrives. It groups incoming parameters
    /// by name in arrival order, one entry per id, so GetCubaseMappings can tell same-named
    /// parameters apart.
    /// </summary>
    private Dictionary<string, List<ParameterInfoSimple>>? _parametersDictByName;
    /// <summary>
    /// Names that have arrived with at least two different ids; GetCubaseMappings disambiguates
    /// only these names.
    /// </summary>
    private HashSet<string>? _duplicateParameterNames;
    /// <summary>
    /// Ids already recorded in the name table; because HashSet.Add returns false for a repeat, an
    /// id seen again is not appended a second time.
    /// </summary>
    private HashSet<int>? _parametersAlreadySet;
    /// <summary>
    /// LED levels recomputed by UpdateLedValues and handed to each device call, so they must be
    /// current before a page or update is sent.
    /// </summary>
    private readonly LedStates _ledStates;
    /// <summary>
    /// Left and right selector indicators, switched between Top and Bottom by the track and preset
    /// selector modes.
    /// </summary>
    private readonly InfoSelectorStates _infoSelectorStates;
    /// <summary>
    /// Undo and redo availability last reported by the DAW; only a different reported state
    /// triggers an LED recompute and page resend.
    /// </summary>
    private EditHistoryState _editHistoryState;

    // Utility helpers for performance and clarity
    private readonly FeedbackSuppressor _feedbackSuppressor;
    /// <summary>
    /// Turns left/right navigation into ValueChanged events that drive track or device selection.
    /// </summary>
    private readonly IxleNor.Runtime.Helpers.EncoderHandler _encoderHandlerLeft;
    /// <summary>
    /// Turns up/down navigation into ValueChanged events that drive page changes.
    /// </summary>
    private readonly IxleNor.Runtime.Helpers.EncoderHandler _encoderHandlerRight;
    /// <summary>
    /// Times when switches 12 and 13 were last pressed, compared on release to tell a short press
    /// from a hold.
    /// </summary>
    private DateTime _encoder1TimeDown;
    private DateTime _encoder2TimeDown;
    /// <summary>
    /// Selector modes toggled by short presses of switches 12 and 13; track mode routes
    /// left-encoder turns to ChangeTrack, preset mode blocks page changes from the right encoder.
    /// </summary>
    private bool _trackSelectorMode;
    private bool _presetSelectorMode;
    /// <summary>
    /// Guard that makes OnInstrumentChangeDetectedAsync return at once while a refresh is marked as
    /// running.
    /// </summary>
    private bool _isRefreshing;

    // Change detection for automatic parameter refresh (e.g., when loading instrument plugin)
    private readonly ParameterChangeDetector _parameterChangeDetector;

    // ================ EVENTS ================

    public event EventHandler<(Plugin?, Profile?)>? ProfileDataChanged;
    /// <summary>
    /// ProfileDataChanged carries the current plugin and profile after loads and page changes, or
    /// (null, null) when no plugin is selected or the DAW disconnects. ParameterMappingChanged is
    /// raised for single mappings on the active page.
    /// </summary>
    public event EventHandler<IParameterMapping>? ParameterMappingChanged;

    // LED intensity and brightness, configurable from settings (via SetLedIntensity)
    // Defaults match the previous hard‑coded values for Medium.
    private int _ledDimmedStrength = LedStrength.For(LedIntensity.Medium).Dimmed;
    private int _ledStrength = LedStrength.For(LedIntensity.Medium).Lit;

    // ================ CONSTRUCTOR / SETUP ================

    public MappingService(ILoggerService loggerService, IPluginProfileService pluginProfileService,
        IDeviceCommunicationService deviceCommunicationService, IDawService dawService,
        IProfileRepository profileRepository, ISettingsService settingsService)
    {
        _logger = loggerService;
        _pluginProfileService = pluginProfileService;
        _profileRepository = profileRepository;
        _deviceCommunicationService = deviceCommunicationService;
        _dawService = dawService;
        // A profile can therefore exist before any plugin is known; _currentPlugin stays null
        // until SetCurrentPlugin runs, so paths that need both return early until then.
        _currentProfile = _pluginProfileService.GetCurrentProfile();
        _ledStates = new LedStates();
        _infoSelectorStates = new InfoSelectorStates();
        // Both flags start false, so under Ableton Live the undo and redo LEDs stay off until the
        // DAW reports its edit history.
        _editHistoryState = new EditHistoryState(false, false);
        _feedbackSuppressor = new FeedbackSuppressor(12, 200);
        _encoderHandlerLeft = new IxleNor.Runtime.Helpers.EncoderHandler();
        _encoderHandlerLeft.ValueChanged += EncoderLeftValueChanged;
        _encoderHandlerRight = new IxleNor.Runtime.Helpers.EncoderHandler();
        _encoderHandlerRight.ValueChanged += EncoderRightValueChanged;
        // The detector shares the service's logger; its significant-change event is wired to the
        // refresh handler below.
        _parameterChangeDetector = new ParameterChangeDetector(loggerService);
        _parameterChangeDetector.SignificantChangeDetected += OnSignificantParameterChangeDetected;
        _settingsService = settingsService;
        // A settings change only updates the LED strengths used by the next UpdateLedValues;
        // nothing is sent to the device from the handler.
        _settingsService.SettingsChanged += SettingsChanged;
    }

    /// <summary>
    /// Event signatures require void, so the handler is async void and awaits the refresh itself
    /// after logging.
    /// </summary>
    private async void OnSignificantParameterChangeDetected(object? sender, EventArgs e)
    {
        _logger.Log("Instrument change detected — refreshing parameters", LoggerPrefix);
        await OnInstrumentChangeDetectedAsync();
    }

    private async Task OnInstrumentChangeDetectedAsync()
    {
        // A second detection while the flag is set is dropped rather than queued.
        if (_isRefreshing)
            return;

        try
        {
            _isRefreshing = true;
            _logger.Log("Auto-refreshing parameters after instrument change", LoggerPrefix);
        }
        finally
        {
            // The finally block clears the flag even if logging throws, so a later detection is
            // not blocked.
            _isRefreshing = false;
        }
    }

    // ================ PUBLIC QUERY METHODS ================

    public Profile? GetCurrentProfile()
    {
        return _currentProfile;
    }

    public Plugin? GetCurrentPlugin()
    {
        return _currentPlugin;
    }

    // ================ HARDWARE → Daw EVENT HANDLING ================

    public async Task HandleDeviceEventsAsync(PkgEvents pkgEvents)
    {
        // Each step is awaited before the next, so knob values are mapped before switches and
        // touch are handled; navigation runs last and synchronously.
        await HandleKnobsInEvents(pkgEvents);
        await HandleSwitchesInEvents(pkgEvents);
        await HandleTouchEvent(pkgEvents);
        HandleNavigationEvent(pkgEvents);
    }

    public async Task MapHardwareToDawAsync(int deviceIndex, ushort value)
    {
        // The control is looked up only on the page whose PageIndex equals CurrentPageIndex; with
        // no profile, no such page or no control at that device index, nothing happens.
        ParameterMapping? parameter = _currentProfile?.ProfilePages
            .FirstOrDefault(p => p.PageIndex == _currentProfile.CurrentPageIndex)
            ?.ParameterMappings.FirstOrDefault(p => p.DeviceIndex == deviceIndex);
        if (parameter == null) return;

        bool didUpdate = false; // Track if any value actually changed
        // Every mapping on any page that shares the parameter's Id is updated, so the same
        // parameter shown on several pages or controls stays in step. The list includes the found
        // mapping itself, so it is never empty here.
        var allParametersToUpdate = _currentProfile?.ProfilePages
            .SelectMany(p => p.ParameterMappings)
            .Where(p => p.Parameter.Id == parameter.Parameter.Id).ToList();

        // For switch parameters, map 0/1 to the actual device value range
        // This sets CurrentValue directly, and the common path below will recalculate CurrentSteps
        if (parameter.ControlType == ControlType.Button)
        {
            // Switches carry 0 or 1: 1 selects the device range maximum and any other value the
            // minimum, e.g. Min 0, Max 1 and value 1 give 1. Buttons set didUpdate for each
            // mapping, so every press is sent.
            var targetValue = value == 1 ? parameter.DeviceValue.MaxValue : parameter.DeviceValue.MinValue;
            foreach (var p in allParametersToUpdate!)
            {
                p.DeviceValue.CurrentValue = targetValue;
                p.DeviceValue.CalculateSteppedValue(p.CurrentSteps);
                p.UpdateDeviceValue();
                didUpdate = true;
            }
        }
        else
        {
            // The |= still evaluates UpdateSteppedValue for every mapping, so all are updated even
            // after one has reported a change; any single change triggers the send.
            foreach (var p in allParametersToUpdate!)
            {
                // Any mapping in the list that changed triggers the send.
                didUpdate |= p.UpdateSteppedValue(value);
                p.UpdateDeviceValue();
            }
        }

        if (didUpdate)
        {
            // Only the mapping found on the current page is sent; the others share its parameter
            // and were updated to match.
            await SendParameterToDaw(parameter);
        }
    }

    // ================ DAW → HARDWARE FEEDBACK ================

    public async Task ProcessFeedbackAsync(FeedbackMessage feedbackMessage)
    {
        // Each case casts Data to the type that message carries; a payload of another type throws
        // InvalidCastException.
        switch (feedbackMessage.Type)
        {
            case FeedbackType.ParameterUpdate:
                if (feedbackMessage.Data == null) return;
                // Parameter updates are ignored until both a plugin and a profile are loaded.
                if (_currentPlugin == null || _currentProfile == null) return;
                ParameterInfoSimple parameterInfoSimple = (ParameterInfoSimple)feedbackMessage.Data;
                _parameterChangeDetector.TrackParameter(parameterInfoSimple.Id, parameterInfoSimple.Name);
                List<IParameterMapping> parameterMappingsSimple = SetParameterSimple(parameterInfoSimple);
                // Only mappings on the current page, or the bypass mapping, which counts as on
                // every page, are sent to the device.
                parameterMappingsSimple = GetParameterMappingsOnCurrentPage(parameterMappingsSimple);
                if (parameterMappingsSimple.Count > 0)
                {
                    // LEDs are recomputed first because the bypass LED follows the bypass
                    // mapping's value, which this update may have changed.
                    UpdateLedValues();
                    await _deviceCommunicationService.SendParameterUpdatesAsync(parameterMappingsSimple, _currentPlugin,
                        _currentProfile, _ledStates, _infoSelectorStates);
                }

                break;

            // Full parameter info, with range and enabled state, updates or creates mappings
            // through SetParameter; nothing is sent to the device directly, the page goes out
            // later on PluginInfoDone.
            case FeedbackType.ParameterInfo:
                if (feedbackMessage.Data == null) return;

                ParameterInfo parameterInfo = (ParameterInfo)feedbackMessage.Data;

                _parameterChangeDetector.TrackParameter(parameterInfo.Id, parameterInfo.Name);

                SetParameter(parameterInfo);
                break;

            case FeedbackType.ParameterProcessValueUpdate:
                if (feedbackMessage.Data == null) return;

                ParameterInfo updateParameterInfo = (ParameterInfo)feedbackMessage.Data;
                // Unlike ParameterUpdate, a value update for an unknown parameter creates a new
                // mapping, which the page filter below then decides whether to send.
                List<IParameterMapping> updateParameterMappings = SetParameterProcessValue(updateParameterInfo);
                if (_currentProfile != null)
                {
                    updateParameterMappings = GetParameterMappingsOnCurrentPage(updateParameterMappings);
                    if (updateParameterMappings.Count > 0)
                    {
                        UpdateLedValues();
                        await _deviceCommunicationService.SendParameterUpdatesAsync(updateParameterMappings,
                            _currentPlugin,
                            _currentProfile, _ledStates, _infoSelectorStates);
                    }
                }


                break;

            // Only display text changes here, so LEDs are not recomputed before sending.
            case FeedbackType.ParameterDisplayValueUpdate:
                if (feedbackMessage.Data == null) return;
                ParameterInfo displayParameterInfo = (ParameterInfo)feedbackMessage.Data;
                List<IParameterMapping> displayParameterMapping = SetParameterDisplayValue(displayParameterInfo);
                if (_currentProfile != null)
                {
                    displayParameterMapping = GetParameterMappingsOnCurrentPage(displayParameterMapping);
                    if (displayParameterMapping.Count > 0)
                    {
                        await _deviceCommunicationService.SendParameterUpdatesAsync(displayParameterMapping,
                            _currentPlugin, _currentProfile, _ledStates, _infoSelectorStates);
                    }
                }

                break;

            case FeedbackType.PluginInfo:
                if (feedbackMessage.Data == null) return;

                _currentDeviceInfo = (DeviceInfo)feedbackMessage.Data;
                // Changes tracked for the previous plugin must not carry over to the new one.
                _parameterChangeDetector.Reset();

                // keep altered profile in cache
                if (_currentProfile != null)
                {
                    // The outgoing profile is cached before it is replaced, so edits made to it
                    // are kept.
                    _pluginProfileService.SetProfileInCache(_currentProfile);
                }

                // Under Cubase the name tables start empty for each plugin, so duplicate detection
                // covers only the new plugin's parameters.
                if (_dawService.DawType == DawType.Cubase)
                {
                    _parametersAlreadySet = new HashSet<int>();
                    _parametersDictByName = new Dictionary<string, List<ParameterInfoSimple>>();
                    _duplicateParameterNames = new HashSet<string>();
                }

                // then load next profile, else create new profile
                if (!await SetCurrentPlugin(_currentDeviceInfo))
                {
                    // When SetCurrentPlugin returns false (no plugin resolved, or the profile
                    // service reported false), the completion step is skipped here and runs on a
                    // later PluginInfoDone.
                    break;
                }

                await HandlePluginInfoDone();
                break;

            case FeedbackType.PluginInfoDone:
                _parameterChangeDetector.OnDeviceInfoDone();
                await HandlePluginInfoDone();
                break;

            case FeedbackType.NoPluginSelected:
                // Clears the device page with a message and tells listeners there is no plugin or
                // profile; unlike a disconnect, local state is kept.
                await _deviceCommunicationService.SendClearPageWithTextAsync("No plugin selected", _ledStates,
                    _infoSelectorStates, _dawService.DawType);
                ProfileDataChanged?.Invoke(this, (null, null));
                break;

            case FeedbackType.DawDisconnected:
                // Local and profile-service state are cleared before listeners are told, so a
                // handler reading GetCurrentProfile sees null.
                ResetLocalState();
                _pluginProfileService.ResetState();
                ProfileDataChanged?.Invoke(this, (null, null));
                await _deviceCommunicationService.SendTextPageAsync("No Daw connected", _ledStates);
                break;

            case FeedbackType.UndoRedoState:
                EditHistoryState newState = (EditHistoryState)feedbackMessage.Data!;
                // An unchanged undo/redo state causes no LED or device traffic.
                if (_editHistoryState != newState)
                {
                    _editHistoryState = newState;
                    UpdateLedValues();
                    await _deviceCommunicationService.SendPageAsync(_currentPlugin, _currentProfile, _ledStates,
                                        _infoSelectorStates, _dawService.DawType, true);
                }
                break;

            // Heartbeat and ParameterEditToggled are accepted without action so they do not fall
            // to the unknown-message warning.
            case FeedbackType.Heartbeat:
                {
                    break;
                }

            case FeedbackType.ParameterEditToggled:
                {
                    break;
                }

            default:
                _logger.LogWarning($"Unknown feedback message: {feedbackMessage.Data}", LoggerPrefix);
                break;
        }
    }

    /// <summary>
    /// Clears plugin, profile, device info and the Cubase name tables; LED, selector and
    /// edit-history states are kept. With the tables null, Cubase bookkeeping in SetParameter and
    /// SetParameterSimple is skipped until the next PluginInfo.
    /// </summary>
    private void ResetLocalState()
    {
        _currentPlugin = null;
        _currentProfile = null;
        _currentDeviceInfo = null;
        _parametersDictByName = null;
        _duplicateParameterNames = null;
        _parametersAlreadySet = null;
        _parameterChangeDetector.Reset();
    }

    // ================ PARAMETER MANAGEMENT ================
    private async Task SendParameterToDaw(ParameterMapping parameterMapping)
    {
        try
        {
            // Without a loaded plugin and profile nothing is sent.
            if (_currentPlugin == null || _currentProfile == null)
            {
                return;
            }

            var deviceValue = parameterMapping.DeviceValue;
            // The value is normalized to 0..1 from the device range, e.g. Min 0, Max 127 and
            // Current 64 give 64 / 127 ≈ 0.504. A zero or negative range gives 0, and the clamp
            // keeps an out-of-range current value inside 0..1.
            float range = deviceValue.MaxValue - deviceValue.MinValue;
            float normalizedValue = range > 0
                ? Math.Clamp((deviceValue.CurrentValue - deviceValue.MinValue) / range, 0f, 1f)
                : 0f;

            // Under Cubase no parameter change is sent from here.
            if (_dawService.DawType != DawType.Cubase)
            {
                await _dawService.SendParameterChangeAsync(
                    _currentDeviceInfo?.TrackIndex ?? 0,
                    _currentDeviceInfo?.PluginIndex ?? 0,
                    parameterMapping.Parameter.Index,
                    normalizedValue);
            }
        }
        catch (Exception ex)
        {
            // Send failures are logged at debug level and swallowed, so one failed send does not
            // stop the hardware event handling that called it.
            _logger.LogDebug("ERROR: Failed to send parameter change to Daw: " + ex.Message, LoggerPrefix);
        }
    }

    // ================ COMMAND HANDLING ================

    public async Task SendDawCommandAsync(DawCommandType commandType)
    {
        // Any failure of a command is logged and swallowed; command types without a case do
        // nothing.
        try
        {
            switch (commandType)
            {
                case DawCommandType.Undo:
                    await _dawService.SendUndoAsync();
                    break;

                case DawCommandType.Redo:
                    await _dawService.SendRedoAsync();
                    break;

                case DawCommandType.BypassToggle:
                    {
                        // The bypass mapping is searched across all pages: ControlType.Bypass
                        // first, then Parameter.Bypass.
                        var bypassParam = GetBypassParameterMapping();
                        if (bypassParam != null)
                        {
                            // The local value is flipped before sending, and its CurrentValue goes
                            // to the DAW as it is, without the normalization SendParameterToDaw
                            // applies.
                            bypassParam.DeviceValue.FlipBooleanValue();
                            var bypassValue = bypassParam.DeviceValue.CurrentValue;
                            await _dawService.SendParameterChangeAsync(
                                _currentDeviceInfo?.TrackIndex ?? 0,
                                _currentDeviceInfo?.PluginIndex ?? 0,
                                bypassParam.Parameter.Index,
                                bypassValue);

                            // Only the LED state is recomputed; the device is not sent a page from
                            // here.
                            UpdateLedValues();
                        }
                        else
                        {
                            _logger.LogWarning("BypassToggle: no bypass parameter found on current profile",
                                LoggerPrefix);
                        }

                        break;
                    }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Failed to send Daw command {commandType} to Daw: {ex.Message}", LoggerPrefix);
        }
    }


    public Task ChangeTrack(int trackIndexToMove)
    {
        return Task.CompletedTask;
        // mapping is switched in Daw by observer
        // also setting track selector to true and deselecting plugin

        // if observers are enabled this is changed via observer, nothing to do here
    }

    public Task ChangeDevice(int deviceIndexToMove)
    {
        return Task.CompletedTask;
        // mapping is switched in Daw by observer
        // also setting plugin selector and deselecting track

        // if observers are enabled this is changed via observer, nothing to do here
    }

    // ================ PARAMETER MANAGEMENT ================

    private void SetParameter(ParameterInfo parameterInfo)
    {
        // Full parameter info is only applied once both a plugin and a profile are loaded.
        if (_currentPlugin == null || _currentProfile == null)
        {
            return;
        }

        // Profiles named Not-Scanned or Failed-Scan are left unchanged.
        if (_currentProfile.Name is "Not-Scanned" or "Failed-Scan")
        {
            // ignore updating profiles that cannot be scanned
            return;
        }

        // special parameter (bypass) handled elsewhere; Avoid creating a duplicate mapping for -1
        if (IsSpecialParameter(parameterInfo))
        {
            // here all special handled (e.g. bypass)
            return;
        }

        // Track all parameters that arrive for flow-control but don't process them (avoid double instance on devices)
        if (_dawService.DawType == DawType.Cubase)
        {
            // Cubase bookkeeping records only the first arrival of each id. Example: ids 10 and 11
            // both named Gain give Gain → [10, 11] and add Gain to the duplicates; id 10 arriving
            // again is not recorded again.
            if (_parametersAlreadySet != null && _parametersAlreadySet.Add(
                    parameterInfo.Id) && _parametersDictByName != null &&
                parameterInfo.Name != null) //if parameter already set (name or id do not match), we skip it.
            {
                if (_parametersDictByName.TryGetValue(parameterInfo.Name, out var parameters))
                {
                    parameters.Add(new ParameterInfoSimple
                    {
                        Id = parameterInfo.Id,
                        Name = parameterInfo.Name,
                        Value = parameterInfo.Value,
                        DisplayValue = parameterInfo.DisplayValue,
                        Enabled = parameterInfo.Enabled
                    });
                    // A name joins the duplicate set when its second distinct id arrives; later
                    // ids with that name find it already there.
                    if (parameters.Count == 2)
                    {
                        _duplicateParameterNames?.Add(parameterInfo.Name);
                    }
                }
                else
                {
                    _parametersDictByName[parameterInfo.Name] =
                    [
                        new ParameterInfoSimple
                        {
                            Id = parameterInfo.Id,
                            Name = parameterInfo.Name,
                            Value = parameterInfo.Value,
                            DisplayValue = parameterInfo.DisplayValue,
                            Enabled = parameterInfo.Enabled
                        }
                    ];
                }
            }
        }

        List<IParameterMapping>? parameters2 = GetParameterMappings(parameterInfo);
        if (parameters2 == null)
        {
            //first time loading parameters
            return;
        }

        // this parameter is not present in the profile so we need to create a new parameter mappings
        if (parameters2.Count == 0)
        {
            // A parameter with no mapping gets a new one only for a DAW-native plugin whose
            // profile is N-Default; other profiles drop it.
            if (IsPluginDawNative(_currentPlugin) && _currentProfile.Name == "N-Default")
            {
                var newParameterMapping = CreateNewParameterWithDeviceValue(parameterInfo);
                SetParameterData(parameterInfo, newParameterMapping);
            }

            // other profiles are fixed after creation, new parameters are discarded
            return;
        }

        // Every existing mapping for the parameter takes the DAW's name, range, value, text and
        // enabled state, is reconfigured, and then goes through SetParameterData, which may raise
        // ParameterMappingChanged.
        foreach (var p in parameters2)
        {
            p.Parameter.Name = parameterInfo.Name;
            p.DeviceValue.MinValue = parameterInfo.Min;
            p.DeviceValue.MaxValue = parameterInfo.Max;
            p.DeviceValue.CurrentValue = parameterInfo.Value;
            p.DeviceValue.ValueString = parameterInfo.DisplayValue;
            p.DeviceValue.Enabled = parameterInfo.Enabled;
            p.ConfigureFromDeviceValue();
            SetParameterData(parameterInfo, p);
        }
    }

    private static bool IsPluginDawNative(Plugin? plugin)
    {
        // True only for a non-null plugin whose format reports itself DAW-native.
        return plugin is not null && plugin.Format.IsDawNative();
    }

    private List<IParameterMapping> SetParameterSimple(ParameterInfoSimple parameterInfo)
    {
        // Track all parameters that arrive for flow-control but don't process them (avoid double instance on devices)
        if (_dawService.DawType == DawType.Cubase)
        {
            // Same Cubase bookkeeping as SetParameter, but the incoming object itself is stored in
            // the name table.
            if (_parametersAlreadySet != null && _parametersAlreadySet.Add(
                    parameterInfo.Id) && _parametersDictByName != null &&
                parameterInfo.Name != null) //if parameter already set (name or id do not match), we skip it.
            {
                if (_parametersDictByName.TryGetValue(parameterInfo.Name, out var parameters))
                {
                    parameters.Add(parameterInfo);
                    if (parameters.Count == 2)
                    {
                        _duplicateParameterNames?.Add(parameterInfo.Name);
                    }
                }
                else
                {
                    _parametersDictByName[parameterInfo.Name] = [parameterInfo];
                }
            }
        }

        // The caller relies on a non-null list; an empty result means nothing to update or send.
        List<IParameterMapping> parameterMappings = GetParameterMappings(parameterInfo);
        if (parameterMappings.Count == 0)
        {
            return new List<IParameterMapping>();
        }

        foreach (IParameterMapping parameterMapping in parameterMappings)
        {
            bool shouldIgnoreProcessValue = false;
            // For a button whose device index the suppressor is still ignoring, SetParameterData
            // skips the value and applies only the display text.
            if (parameterMapping.ControlType == ControlType.Button)
            {
                // if this is a button, we want to FlipBooleanValue feedback
                shouldIgnoreProcessValue = _feedbackSuppressor.IsIgnoringFeedback(parameterMapping.DeviceIndex);
            }

            SetParameterData(parameterInfo, parameterMapping, shouldIgnoreProcessValue);
        }

        return parameterMappings;
    }

    public IParameterMapping? GetParameterMapping(ParameterInfo parameterInfo)
    {
        // Lookups use only Id and Name, so only those are copied.
        ParameterInfoSimple parameterInfoSimple = new()
        {
            Id = parameterInfo.Id,
            Name = parameterInfo.Name
        };
        return GetParameterMapping(parameterInfoSimple);
    }

    private IParameterMapping? GetParameterMapping(ParameterInfoSimple parameterInfo)
    {
        if (!HasParameterMappings())
        {
            return null;
        }

        // Id -1 always resolves to the bypass mapping, or null if the profile has none.
        if (parameterInfo.Id == -1)
        {
            return GetBypassParameterMapping();
        }

        return GetParameterMappings(parameterInfo).FirstOrDefault();
    }

    private List<IParameterMapping> GetParameterMappings(ParameterInfo parameterInfo)
    {
        ParameterInfoSimple parameterInfoSimple = new()
        {
            Id = parameterInfo.Id,
            Name = parameterInfo.Name
        };
        return GetParameterMappings(parameterInfoSimple);
    }

    /// <summary>
    /// Returns an empty list when there is no profile or the first page has no mapping list. A
    /// bypass id with no bypass mapping falls through to the DAW-specific lookup.
    /// </summary>
    private List<IParameterMapping> GetParameterMappings(ParameterInfoSimple parameterInfo)
    {
        if (!HasParameterMappings())
        {
            return [];
        }

        if (IsBypassParameter(parameterInfo))
        {
            IParameterMapping? bypassParameter = GetBypassParameterMapping();
            if (bypassParameter != null)
            {
                return [bypassParameter];
            }
        }

        // all other parameters are DawNative specific keeping track of Page/Scenes
        if (_dawService.DawType != DawType.Cubase)
        {
            return GetAbletonMappings(parameterInfo);
        }

        return GetCubaseMappings(parameterInfo);
    }

    private bool HasParameterMappings()
    {
        // Only the first page is checked for a mapping list.
        return _currentProfile?.ProfilePages?.FirstOrDefault()?.ParameterMappings != null;
    }

    private static bool IsBypassParameter(ParameterInfoSimple parameterInfo)
    {
        return parameterInfo.Id == -1;
    }

    /// <summary>
    /// Flattens every page, the unsorted page included, into a new list on each call.
    /// </summary>
    private List<IParameterMapping> AllMappings() =>
        _currentProfile?.ProfilePages.SelectMany(p => p.ParameterMappings).Cast<IParameterMapping>().ToList() ?? [];

    private List<IParameterMapping> GetCubaseMappings(ParameterInfoSimple parameterInfo)
    {
        //as cubase profiles are the same for all plugins, we need to match the parameters by name
        var results = AllMappings()
            .Where(pm => pm.Parameter.Name == parameterInfo.Name).ToList();
        // Name matching alone is kept unless several mappings share a name recorded as duplicate.
        // The id's position in arrival order then picks the mapping at the same position among
        // results sorted by ParameterId.
        if (results.Count > 1 &&
            _duplicateParameterNames?.Contains(parameterInfo.Name!) == true &&
            _parametersDictByName != null &&
            _parametersDictByName.TryGetValue(parameterInfo.Name!, out var parameters) && parameters != null &&
            parameters.Count > 0)
        {
            ParameterInfoSimple? foundParameterInList = parameters.FirstOrDefault(p => p.Id == parameterInfo.Id);
            if (foundParameterInList == null)
            {
                return results;
            }

            var index = parameters.IndexOf(foundParameterInList);
            // Example: Gain arrived as [id 10, id 11] and matches mappings with ParameterId 3 and
            // 7; id 11 is at position 1, so the mapping with ParameterId 7 is returned. An unknown
            // id or a position past the results returns all matches.
            var newResults = results.OrderBy(p => p.ParameterId).ElementAtOrDefault(index);
            if (newResults == null)
            {
                return results;
            }

            return [newResults];
        }

        return results;
    }

    private List<IParameterMapping> GetAbletonMappings(ParameterInfoSimple parameterInfo)
    {
        // Mappings are matched by Parameter.Index equal to Id minus 1, e.g. id 5 matches index 4,
        // the same offset CreateNewParameterWithDeviceValue stores under Ableton Live.
        return AllMappings().Where(p => p.Parameter.Index == parameterInfo.Id - 1)
            .ToList();
    }

    private IParameterMapping? GetBypassParameterMapping()
    {
        // get bypass ParameterMapping with ControlType bypass
        List<IParameterMapping> allMappings = AllMappings();
        IParameterMapping? bypassParameter =
            allMappings.FirstOrDefault(p => p.ControlType == ControlType.Bypass);

        // get bypass ParameterMapping with Parameter.Bypass = true
        bypassParameter ??= allMappings.FirstOrDefault(p => p.Parameter.Bypass);
        return bypassParameter;
    }

    /// <summary>
    /// Applies a DAW report to one mapping: value unless ignored, display text always, and for full
    /// ParameterInfo also range and enabled state. It reads _currentProfile with a null-forgiving
    /// operator, so it expects a loaded profile, as the callers in this class ensure.
    /// </summary>
    public void SetParameterData<T>(T parameterInfo, IParameterMapping? parameterMapping, bool ignoreProcessValue = false)
        where T : IParameterInfo
    {
        if (!ignoreProcessValue)
        {
            // Only Id, Name and Value are copied, so the value setter sees nothing else from the
            // report.
            SetParameterProcessValue(parameterMapping,
                new ParameterInfo { Id = parameterInfo.Id, Name = parameterInfo.Name, Value = parameterInfo.Value });
        }

        SetParameterDisplayValue(parameterMapping,
            new ParameterInfo
            {
                Id = parameterInfo.Id, Name = parameterInfo.Name, DisplayValue = parameterInfo.DisplayValue
            });
        if (parameterMapping is not null)
        {
            // Range and enabled state come only from full ParameterInfo; the simple form does not
            // update them here.
            if (parameterInfo is ParameterInfo basicParameterInfo)
            {
                parameterMapping.DeviceValue.MinValue = basicParameterInfo.Min;
                parameterMapping.DeviceValue.MaxValue = basicParameterInfo.Max;
                parameterMapping.DeviceValue.Enabled = basicParameterInfo.Enabled;
                // Id -1 marks the mapping as the bypass control, which
                // IsParameterMappingOnCurrentPage then treats as on every page.
                if (basicParameterInfo.Id == -1)
                {
                    parameterMapping.ControlType = ControlType.Bypass;
                }

                parameterMapping.ConfigureFromDeviceValue();
            }
        }

        ProfilePage? activePage = _currentProfile!.ProfilePages
            .FirstOrDefault(p => p.PageIndex == _currentProfile.CurrentPageIndex);
        // Listeners are told only when the mapping belongs to the page whose PageIndex equals
        // CurrentPageIndex, compared by page Id.
        if (activePage != null && parameterMapping.ProfilePageId == activePage.Id)
        {
            ParameterMappingChanged?.Invoke(this, parameterMapping);
        }
    }

    public IParameterMapping SetParameterTitle(ParameterInfo parameterInfo)
    {
        // Returns the existing mapping or a newly created one; the bypass parameter keeps its
        // name, others take the reported name.
        if (IsSpecialParameter(parameterInfo))
        {
            return GetParameterMapping(parameterInfo) ??
                   CreateNewParameterWithDeviceValue(parameterInfo);
        }

        IParameterMapping parameterMapping = GetParameterMapping(parameterInfo) ??
                                             CreateNewParameterWithDeviceValue(parameterInfo);
        parameterMapping.Parameter.Name = parameterInfo.Name;
        return parameterMapping;
    }

    private List<IParameterMapping> SetParameterProcessValue(ParameterInfo parameterInfo)
    {
        // A bypass report returns the bypass mapping, creating one if none exists.
        if (IsSpecialParameter(parameterInfo))
        {
            IParameterMapping processValueParameter = GetParameterMapping(parameterInfo) ??
                                                      CreateNewParameterWithDeviceValue(parameterInfo);
            return [processValueParameter];
        }

        List<IParameterMapping> parameterMappings = GetParameterMappings(parameterInfo);
        // An unknown parameter gets a new mapping, which already carries the reported value from
        // its creation, so the loop below is skipped.
        if (parameterMappings.Count == 0)
        {
            IParameterMapping processValueParameter = CreateNewParameterWithDeviceValue(parameterInfo);
            parameterMappings.Add(processValueParameter);
            return parameterMappings;
        }

        // Each matching mapping takes the raw value, recomputes its stepped value from its
        // CurrentSteps and is flagged for sending to the device.
        foreach (IParameterMapping parameterMapping in parameterMappings)
        {
            // this is always sent from the Daw, to set the value
            parameterMapping.DeviceValue.CurrentValue = parameterInfo.Value;
            parameterMapping.DeviceValue.CalculateSteppedValue(parameterMapping.CurrentSteps);
            parameterMapping.DeviceValue.ShouldUpdateOnDevice = true;
        }

        return parameterMappings;
    }

    private void SetParameterProcessValue(IParameterMapping? parameterMapping, ParameterInfo parameterInfo)
    {
        // this is always sent from the Daw, to set the value
        parameterMapping.DeviceValue.CurrentValue = parameterInfo.Value;
        parameterMapping.DeviceValue.CalculateSteppedValue(parameterMapping.CurrentSteps);
        parameterMapping.DeviceValue.ShouldUpdateOnDevice = true;
    }

    private List<IParameterMapping> SetParameterDisplayValue(ParameterInfo parameterInfo)
    {
        // Same creation rules as the value path above; only the display text is applied to
        // existing mappings.
        if (IsSpecialParameter(parameterInfo))
        {
            IParameterMapping displayValueParameter = GetParameterMapping(parameterInfo) ??
                                                      CreateNewParameterWithDeviceValue(parameterInfo);
            return [displayValueParameter];
        }

        List<IParameterMapping> parameterMappings = GetParameterMappings(parameterInfo);
        if (parameterMappings.Count == 0)
        {
            IParameterMapping displayValueParameter = CreateNewParameterWithDeviceValue(parameterInfo);
            parameterMappings.Add(displayValueParameter);
            return parameterMappings;
        }

        foreach (IParameterMapping parameterMapping in parameterMappings)
        {
            parameterMapping.DeviceValue.ValueString = parameterInfo.DisplayValue;
            parameterMapping.DeviceValue.ShouldUpdateOnDevice = true;
        }

        return parameterMappings;
    }

    private void SetParameterDisplayValue(IParameterMapping parameterMapping, ParameterInfo parameterInfo)
    {
        // Besides the display text, the reported name replaces the parameter's name.
        parameterMapping.Parameter.Name = parameterInfo.Name;
        // this is always sent from the Daw, to set the display value, without changing the CurrentValue
        parameterMapping.DeviceValue.ValueString = parameterInfo.DisplayValue;
        parameterMapping.DeviceValue.ShouldUpdateOnDevice = true;
    }

    private IParameterMapping CreateNewParameterWithDeviceValue(ParameterInfo parameterInfo)
    {
        // for Daw which are not Cubase, we use the id as index to get the bypass with -1
        var parIndex = _dawService.DawType == DawType.AbletonLive ? parameterInfo.Id - 1 : parameterInfo.Id;
        Parameter parameter = new Parameter
        {
            Index = parIndex,
            Name = parameterInfo.Name,
            Discrete = parameterInfo.Quantized,
            Automatable = true,
            // The host reports none of these; they are stored empty, as the columns take no null.
            Orientation = "",
            Unit = "",
            DefaultValue = "",
            ValueStrings = []
        };

        // DeviceIndex -1 leaves the new mapping unbound to any hardware control.
        var parameterMapping = new ParameterMapping
        {
            Parameter = parameter,
            DeviceIndex = -1,
            DeviceValue = new DeviceValue
            {
                MinValue = parameterInfo.Min,
                MaxValue = parameterInfo.Max,
                CurrentValue = parameterInfo.Value, //this is always 0-1 normalized
                ValueString = parameterInfo.DisplayValue,
                Enabled = parameterInfo.Enabled
            }
        };

        // For DAW-native plugins the control type and related properties are inferred before the
        // mapping is configured from its device value.
        if (IsPluginDawNative(_currentPlugin))
        {
            //for dawnative control we need to infer the control type and other properties
            parameterMapping.InferTypesFromAbletonNativeParameter();
        }

        parameterMapping.ConfigureFromDeviceValue();

        // With no profile loaded there is no page to hold the new mapping.
        if (_currentProfile == null)
            return parameterMapping;

        // A profile without pages gets a single initial page so the new mapping has somewhere to
        // go.
        if (_currentProfile!.ProfilePages == null || _currentProfile.ProfilePages.Count == 0)
        {
            CreateInitialPage();
        }

        // New mappings go to the unsorted page (PageIndex -1) when one exists, otherwise to the
        // first page, which throws if that page already has a control at the same device index.
        ProfilePage? unsortedPage = _currentProfile.ProfilePages.FirstOrDefault(p => p.PageIndex == -1);
        if (unsortedPage != null)
        {
            unsortedPage.ParameterMappings.Add(parameterMapping);
        }
        else
        {
            if (parameterMapping.DeviceIndex != -1 &&
                _currentProfile.ProfilePages.FirstOrDefault()!.ParameterMappings.Any(p =>
                    p.DeviceIndex == parameterMapping.DeviceIndex))
            {
                throw new Exception("Parameter with same device index already exists on page");
            }

            _currentProfile.ProfilePages.FirstOrDefault()?.ParameterMappings.Add(parameterMapping);
        }

        return parameterMapping;
    }

    private static bool IsSpecialParameter(ParameterInfo parameterInfo)
    {
        // Id -1 is the bypass parameter; the SetParameter and Set...Value methods use this test to
        // route bypass reports to the bypass mapping.
        return parameterInfo.Id == -1;
    }

    // ================ PROFILE MANAGEMENT ================

    public async Task UpdateMappingForProfileAsync(Profile profile)
    {
        // The first non-automatable mapping decides: if it has no DeviceValue, or there is no such
        // mapping, all non-automatable mappings are checked.
        _currentProfile = profile;
        if (profile.ProfilePages.SelectMany(p => p.ParameterMappings)
                .FirstOrDefault(p => !p.Parameter.Automatable)
                ?.DeviceValue == null)
        {
            // need to convert
            CreateNewDeviceValues(profile);
        }
    }

    private static void CreateNewDeviceValues(Profile profile)
    {
        // Only non-automatable mappings without a DeviceValue get a new empty one; existing values
        // are kept.
        var parameterNotAutomatable = profile.ProfilePages.SelectMany(p => p.ParameterMappings)
            .Where(p => !p.Parameter.Automatable);
        List<ParameterMapping> notAutomatable = parameterNotAutomatable.ToList();
        foreach (var p in notAutomatable)
        {
            if (p.DeviceValue == null)
            {
                p.DeviceValue = new DeviceValue();
            }
        }
    }

    // ================ HARDWARE INPUT HANDLING ================

    private async Task HandleKnobsInEvents(PkgEvents pkgEvents)
    {
        // Each knob first marks its device index in the suppressor and then maps its value; all
        // knobs in the event are started before the method awaits them together.
        List<int> knobsInEvent = pkgEvents.GetKnobsInEvent();
        List<Task> tasks = knobsInEvent.Select(async e =>
        {
            // Save new known hardware value for suppression (absorb echo of this change from Daw)
            _feedbackSuppressor.StartIgnoringFeedback(e);
            await MapHardwareToDawAsync(e, pkgEvents.GetKnobValue(e));
        }).ToList();
        await Task.WhenAll(tasks);
    }

    private async Task HandleSwitchesInEvents(PkgEvents pkgEvents)
    {
        List<int> switchesInEvent = pkgEvents.GetSwitchesInEvent();
        List<Task> tasks = switchesInEvent.Select(async e =>
        {
            // A toggled state on switch 14 sends undo, on 15 redo and on 31 bypass; other switches
            // do nothing in this loop.
            if (e == 14 && pkgEvents.IsStateToggled(e))
            {
                await SendDawCommandAsync(DawCommandType.Undo);
            }
            else if (e == 15 && pkgEvents.IsStateToggled(e))
            {
                await SendDawCommandAsync(DawCommandType.Redo);
            }
            else if (e == 31 && pkgEvents.IsStateToggled(e))
            {
                await SendDawCommandAsync(DawCommandType.BypassToggle);
            }
        }).ToList();
        await Task.WhenAll(tasks);
        // switches for track and preset selector mode
        if (switchesInEvent.Contains(12) || switchesInEvent.Contains(13))
        {
            // Switches 12 and 13 toggle their selector mode only on a short press: pressed at t
            // and released at t + 300 ms toggles, released at t + 700 ms does not. A press only
            // records its time.
            bool switch12Press = pkgEvents.IsStateToggled(12);
            bool switch13Press = pkgEvents.IsStateToggled(13);

            if (switch12Press)
            {
                _encoder1TimeDown = DateTime.Now;
            }

            if (!switch12Press)
            {
                if ((DateTime.Now - _encoder1TimeDown).TotalMilliseconds < 500)
                {
                    SetTrackSelectorMode(!_trackSelectorMode);
                }
            }

            if (switch13Press)
            {
                _encoder2TimeDown = DateTime.Now;
            }

            if (!switch13Press)
            {
                if ((DateTime.Now - _encoder2TimeDown).TotalMilliseconds < 500)
                {
                    SetPresetSelectorMode(!_presetSelectorMode);
                }
            }
        }
    }

    private void SetTrackSelectorMode(bool value)
    {
        if (_trackSelectorMode == value)
        {
            return;
        }

        // Top shows the mode on and Bottom off, for both selectors.
        _trackSelectorMode = value;
        // Both selector modes show through InfoSelector Top for on and Bottom for off.
        _infoSelectorStates.LeftState = _trackSelectorMode ? InfoSelector.Top : InfoSelector.Bottom;
        // With no plugin the cleared page is sent again so the new indicator state reaches the
        // device.
        if (_currentPlugin == null)
        {
            _deviceCommunicationService.SendClearPageWithTextAsync("No plugin selected", _ledStates,
                    _infoSelectorStates, _dawService.DawType);
        }
    }

    private void SetPresetSelectorMode(bool value)
    {
        if (_presetSelectorMode == value)
        {
            return;
        }

        _presetSelectorMode = value;
        // Same scheme as track mode, on the right indicator.
        _infoSelectorStates.RightState = _presetSelectorMode ? InfoSelector.Top : InfoSelector.Bottom;
        if (_currentPlugin == null)
        {
            _deviceCommunicationService.SendClearPageWithTextAsync("No plugin selected", _ledStates,
                    _infoSelectorStates, _dawService.DawType);
        }
    }

    private async Task HandleTouchEvent(PkgEvents pkgEvents)
    {
        // Touch is handled only when the event carries no navigation.
        if (pkgEvents.GetTouchInEvent() && pkgEvents.GetNavigation() == Navigation.None)
        {
            List<bool> softButtonStates = pkgEvents.GetSoftButtonStates();
            for (int i = 0; i < softButtonStates.Count; i++)
            {
                // Soft button i maps to device index i + 12, e.g. the first button to 12, with
                // pressed sent as 1 and released as 0.
                await MapHardwareToDawAsync(i + 12, (ushort)(softButtonStates[i] ? 1 : 0));
                // The mapping is looked up on the current page, as in MapHardwareToDawAsync.
                ParameterMapping? parameter = _currentProfile?.ProfilePages
                    .FirstOrDefault(p => p.PageIndex == _currentProfile.CurrentPageIndex)
                    ?.ParameterMappings.FirstOrDefault(p => p.DeviceIndex == i + 12);
                // After mapping, listeners get the mapping bound to that index on the current
                // page, so the GUI follows the touch.
                if (parameter != null)
                {
                    ParameterMappingChanged?.Invoke(this, parameter);
                }
            }
        }
    }

    private void HandleNavigationEvent(PkgEvents pkgEvents)
    {
        // Left and Right turn the left encoder, Up and Down the right one; Navigation.None and
        // other values do nothing.
        switch (pkgEvents.GetNavigation())
        {
            case Navigation.Left:
                _encoderHandlerLeft.OnEncoderTurned(true);
                break;
            case Navigation.Right:
                _encoderHandlerLeft.OnEncoderTurned(false);
                break;
            case Navigation.Up:
                _encoderHandlerRight.OnEncoderTurned(true);
                break;
            case Navigation.Down:
                _encoderHandlerRight.OnEncoderTurned(false);
                break;
        }
    }

    private async void EncoderLeftValueChanged(object? sender, int e)
    {
        // In track mode left-encoder steps go to ChangeTrack, otherwise to ChangeDevice.
        if (_trackSelectorMode)
        {
            await ChangeTrack(e);
        }
        else
        {
            await ChangeDevice(e);
        }
    }

    private async void EncoderRightValueChanged(object? sender, int e)
    {
        // In preset mode the right encoder does not change pages.
        if (!_presetSelectorMode)
        {
            await ChangePageAsync(e);
        }
    }

    public async Task ChangePageAsync(int pageIndexDifferenceToNavigate)
    {
        if (_currentProfile == null)
            return;

        // check stuff
        var currentPage = _currentProfile.ProfilePages
            .FirstOrDefault(p => p.PageIndex == _currentProfile.CurrentPageIndex);
        // Nothing happens unless a page with the current PageIndex exists.
        if (currentPage == null)
            return;

        // The target is clamped to 0..Count-1: with 3 pages and current 1, +5 gives min(6, 2) = 2
        // and -4 gives max(-3, 0) = 0.
        int targetIndex = Math.Max(
            Math.Min(_currentProfile.CurrentPageIndex + pageIndexDifferenceToNavigate,
                _currentProfile.ProfilePages.Count - 1), 0);
        if (targetIndex < 0 || targetIndex >= _currentProfile.ProfilePages.Count)
        {
            return;
        }

        // change page
        _currentProfile.CurrentPageIndex = targetIndex;
        // LEDs are recomputed before the page is sent, then listeners get the new page index.
        UpdateLedValues();
        await _deviceCommunicationService.SendPageAsync(_currentPlugin, _currentProfile, _ledStates, _infoSelectorStates,
                    _dawService.DawType, true);
        ProfileDataChanged?.Invoke(this, (_currentPlugin, _currentProfile));
    }

    // ================ HELPER METHODS ================

    private async Task<bool> SetCurrentPlugin(DeviceInfo deviceInfo)
    {
        // The service does the loading; plugin and profile are read back from it afterwards.
        var changed = await _pluginProfileService.SetCurrentPlugin(deviceInfo);
        _currentPlugin = _pluginProfileService.GetCurrentPlugin();
        // With no plugin resolved, false is returned and the previous profile is kept.
        if (_currentPlugin == null) return false;

        // The loaded profile is stamped with the DAW's track and plugin indexes and marked as
        // being set up.
        _currentProfile = _pluginProfileService.GetCurrentProfile();
        if (_currentProfile != null)
        {
            _currentProfile.TrackIndex = deviceInfo.TrackIndex;
        }

        if (_currentProfile != null)
        {
            _currentProfile.PluginIndex = deviceInfo.PluginIndex;
        }

        if (_currentProfile != null)
        {
            _currentProfile.BeingSetup = true;
        }

        // Steps are set from the plugin before anything is sent.
        _currentProfile?.SetSteps(_currentPlugin);
        // The page is sent only when the profile has pages; listeners are told in either case, and
        // the service's changed flag is returned.
        if (_currentProfile?.ProfilePages is { Count: > 0 })
        {
            UpdateLedValues();
            await _deviceCommunicationService.SendPageAsync(_currentPlugin, _currentProfile, _ledStates,
                        _infoSelectorStates, _dawService.DawType, true);
        }

        ProfileDataChanged?.Invoke(this, (_currentPlugin, _currentProfile));

        return changed;
    }

    public void CreateInitialPage()
    {
        // Replaces all pages with one new initial page.
        if (_currentProfile != null)
            _currentProfile.ProfilePages = [DefaultProfileLayoutService.CreateInitialPage()];
    }

    public async Task<bool> CreatePages()
    {
        // Pages are built only when the first page is the unsorted one (PageIndex -1); otherwise
        // true is returned with nothing done.
        if (_currentPlugin == null || _currentProfile == null || _currentProfile.ProfilePages == null ||
            _currentProfile.ProfilePages.ElementAt(0).PageIndex != -1)
        {
            // nothing to do here
            return true;
        }

        ProfilePage unsortedPage = _currentProfile.ProfilePages.FirstOrDefault(p => p.PageIndex == -1) ??
                                   throw new Exception("No unsorted page found.");
        // The unsorted mappings are laid out into new pages, which replace the page list; the
        // profile is then saved to the database and cached.
        List<ProfilePage> newProfilePages =
            DefaultProfileLayoutService.CreatePages(unsortedPage.ParameterMappings.Cast<IParameterMapping>().ToList());
        _currentProfile.ProfilePages.Remove(unsortedPage);
        _currentProfile.ProfilePages = newProfilePages;

        await _pluginProfileService.SaveProfileAndParametersInDatabase(_currentPlugin, _currentProfile,
            IsPluginDawNative(_currentPlugin));
        _pluginProfileService.SetProfileInCache(_currentProfile);
        return true;
    }

    private void UpdateLedValues()
    {
        // Under Ableton Live undo and redo light only when available; other DAWs keep both lit.
        if (_dawService.DawType == DawType.AbletonLive)
        {
            _ledStates.Undo =
                (byte)(_editHistoryState.CanUndo ? _ledStrength : 0);
            _ledStates.Redo =
                (byte)(_editHistoryState.CanRedo ? _ledStrength : 0);
        }
        else
        {
            _ledStates.Undo = (byte)_ledStrength;
            _ledStates.Redo = (byte)_ledStrength;
        }

        // Bypass LED follows the bypass mapping's boolean value, inverted under Ableton Live: true
        // gives the dimmed level there and the lit level elsewhere; with no bypass mapping it is
        // off.
        var bypassMapping = GetBypassParameterMapping();
        if (bypassMapping != null)
        {
            if (_dawService.DawType == DawType.AbletonLive)
            {
                _ledStates.Bypass = (byte)(bypassMapping.DeviceValue.GetBooleanValue()
                    ? _ledDimmedStrength
                    : _ledStrength);
            }
            else
            {
                _ledStates.Bypass = (byte)(bypassMapping.DeviceValue.GetBooleanValue()
                    ? _ledStrength
                    : _ledDimmedStrength);
            }
        }
        else
        {
            _ledStates.Bypass = 0;
        }
    }

    public Task HandleBackgroundImageRequestAsync(PkgImageRequest pkgImageRequest)
    {
        // Image requests are accepted and complete at once without a reply.
        return Task.CompletedTask;
    }

    public async Task UpdatePluginData(Plugin plugin, bool backgroundShouldUpdate)
    {
        // Only updates for the loaded plugin, by Id, are applied; its image and colors are copied
        // over.
        if (_currentPlugin?.Id != plugin.Id)
        {
            return;
        }

        _currentPlugin.BackgroundImageId = plugin.BackgroundImageId;
        _currentPlugin.PrimaryColor = plugin.PrimaryColor;
        _currentPlugin.SecondaryColor = plugin.SecondaryColor;

        if (_currentProfile == null)
        {
            return;
        }

        // The page is resent so the device shows the new image and colors, then listeners refresh.
        await _deviceCommunicationService.SendPageAsync(_currentPlugin, _currentProfile, _ledStates, _infoSelectorStates, _dawService.DawType, true);
        // update summary in GUI
        ProfileDataChanged?.Invoke(this, (_currentPlugin, _currentProfile));
    }

    public async Task UpdateProfileData(Profile profile)
    {
        // A profile for a different plugin, or any profile while no plugin is loaded, is ignored.
        if (_currentPlugin == null || profile.PluginId != _currentPlugin.Id)
        {
            return;
        }

        _currentProfile = profile;

        foreach (var page in _currentProfile.ProfilePages)
        {
            foreach (var mapping in page.ParameterMappings)
            {
                // Each mapping's Steps is assigned to itself, so any logic in its setter runs for
                // the new profile.
                mapping.Steps = mapping.Steps;
            }
        }

        // LEDs are not recomputed here; the existing states go out with the page.
        await _deviceCommunicationService.SendPageAsync(_currentPlugin, _currentProfile, _ledStates, _infoSelectorStates,
            _dawService.DawType, true);
    }

    public void SetLedIntensity(LedIntensity intensity)
    {
        // Both levels come from the intensity table; they take effect on the next UpdateLedValues.
        LedStrength strength = LedStrength.For(intensity);
        _ledDimmedStrength = strength.Dimmed;
        _ledStrength = strength.Lit;
    }

    /// <summary>
    /// Needs both plugin and profile. DAW-native plugins get their pages built from the unsorted
    /// page, and an Ardour plugin with BackgroundImageId 0 is set to 3. Then LEDs are recomputed,
    /// the page is sent and listeners are told.
    /// </summary>
    private async Task HandlePluginInfoDone()
    {
        // done with device and param info - create pages if needed and send to device
        if (_currentProfile == null || _currentPlugin == null)
        {
            return;
        }

        if (IsPluginDawNative(_currentPlugin))
        {
            if (_currentPlugin.Format == PluginFormat.Ardour && _currentPlugin.BackgroundImageId == 0)
            {
                _currentPlugin.BackgroundImageId = 3;
            }

            await CreatePages();
        }

        UpdateLedValues();
        await _deviceCommunicationService.SendPageAsync(_currentPlugin, _currentProfile, _ledStates, _infoSelectorStates, _dawService.DawType, true);
        ProfileDataChanged?.Invoke(this, (_currentPlugin, _currentProfile));
    }

    private bool IsParameterMappingOnCurrentPage(IParameterMapping parameterMapping)
    {
        // The bypass mapping counts as on every page, so its updates are always sent.
        if (parameterMapping.ControlType == ControlType.Bypass)
        {
            // bypass is on all pages
            return true;
        }

        // Other mappings must be contained in the page whose PageIndex equals CurrentPageIndex; a
        // loaded profile is required.
        ProfilePage? page = _currentProfile!
            .ProfilePages
            .FirstOrDefault(p => p.PageIndex == _currentProfile.CurrentPageIndex);

        return page != null && page.ParameterMappings.Cast<IParameterMapping>().Contains(parameterMapping);
    }

    private List<IParameterMapping> GetParameterMappingsOnCurrentPage(List<IParameterMapping> parameterMappings)
    {
        // Keeps the input order of the mappings that pass the page test.
        return parameterMappings.Where(IsParameterMappingOnCurrentPage).ToList();
    }

    private void SettingsChanged(object? sender, Core.Settings.Settings settings)
    {
        // Only LED intensity is taken from the new settings.
        SetLedIntensity(settings.LedIntensity);
    }
}
