using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using ElmeZa.Contracts;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Driver.Settings;
using ElmeZa.UI.Helpers;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// Effect codes the device's HID interface knows; byte 1 of an ED report.
    /// </summary>
    public enum HIDEfect : byte
    {
        noEfect,
        loudness,
        conThearter,
        m6cm_bass,
        m6cm_NC,
        m6cm_ambient,
        m6cm_ANC_noWind,
        m6cm_outdoor,
        m6cm_strongBass,
        m6cm_man,
        m6cm_woman,
        m6cm_cancel_all_noise,
        CVC_0,
        aiRGB,
        PlaybackAiRGB,
        aiModelSetting,
        virtualSound,
        headTracking,
    }

    /// <summary>
    /// The one place the screens reach the devices and the settings through: the audio SDK, the
    /// HID library, the device lists, profiles, auto switch, language and LED settings. It is
    /// created before the SDK is initialised and is called from SDK, HID, timer and worker
    /// threads.
    /// </summary>
    public class DriverInstance
    {
        private static DriverInstance _instance;
        private static readonly object instanceLock = new object();

        public static DriverInstance getInstance()
        {
            lock (instanceLock)
            {
                return _instance ??= new DriverInstance(AppContext.BaseDirectory);
            }
        }

        /// <summary>Drops the instance so the next getInstance builds a new one — used only by tests.</summary>
        public static void ResetInstanceForTests() => _instance = null;

        public ConfigManager configManager;
        public IniFileHelper iniMagicVoice2;
        public IniFileHelper iniRecordingEffect;

        private readonly string appConfigPath;
        private readonly object deviceLock = new object();
        private readonly object settingsLock = new object();
        private IntPtr hidSdkObj = IntPtr.Zero;
        private List<JackDeviceInfo> deviceList = new List<JackDeviceInfo>();
        private List<HIDDeviceInfo> hidDeviceList = new List<HIDDeviceInfo>();

        /// <summary>
        /// The render endpoint with head tracking and its head-tracking HID interface.
        /// </summary>
        public (Guid audEndptUID, IntPtr hidObj) headtrackingDevice;

        /// <summary>
        /// Environment.TickCount of the last report from the device.
        /// </summary>
        public volatile int lastHIDTime;

        /// <summary>
        /// The config root holds the shipped files beside the program; the temp root for per-user
        /// state is the one Path.json records, else a folder under the user's local application
        /// data.
        /// </summary>
        private DriverInstance(string configPath)
        {
            appConfigPath = configPath;
            string tempPath = new JsonConfigHelper().Load<JsonTempPathConfig>(Path.Combine(configPath, "Path.json")).Path;
            if (string.IsNullOrEmpty(tempPath))
            {
                tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElmeZa");
            }

            configManager = new ConfigManager(configPath, tempPath);
            iniMagicVoice2 = new IniFileHelper(Path.Combine(tempPath, "MagicVoice2.ini"));
            iniRecordingEffect = new IniFileHelper(Path.Combine(tempPath, "RecordingEffect.ini"));

            LoadProfiles();
            AutoSwitchCollection = configManager.LoadAutoSwitch();
            // The blink pattern runs once round the colour wheel.
            for (int i = 0; i < LEDArraySize; i++)
            {
                double hue = 6.0 * i / LEDArraySize;
                redColor[i] = (byte)(255 * Math.Clamp(Math.Abs(hue - 3) - 1, 0, 1));
                greenColor[i] = (byte)(255 * Math.Clamp(2 - Math.Abs(hue - 2), 0, 1));
                blueColor[i] = (byte)(255 * Math.Clamp(2 - Math.Abs(hue - 4), 0, 1));
            }
            existLanguages = configManager.GetLangDisplay()
                .Where(x => x.Key == SystemLanguage || File.Exists(GetLanguageFilePath(x.Key)))
                .ToDictionary(x => x.Key, x => x.Value);
        }

        #region SDK and HID life
        public bool HIDSDKInit()
        {
            return HIDSDK.CmHIDSDKInit(ref hidSdkObj) == HIDSDK.CmErr.CE_OK;
        }

        public void HIDSDKUninit()
        {
            if (hidSdkObj != IntPtr.Zero)
            {
                HIDSDK.CmHIDSDKUninit(hidSdkObj);
                hidSdkObj = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The licence GUID comes from a *.GuidPlugin.dll beside the program; with no plugin, or
        /// when the SDK refuses it, the program goes on unlicensed.
        /// </summary>
        public bool ActivateGUIDLicense()
        {
            try
            {
                IGuidProvider provider = PluginLoader.LoadGuidProvider();
                if (ActivateLicense(provider.GetLicenseGuid(), out CmErr err))
                {
                    return true;
                }
                LogHelper.Warning($"License refused: {err}");
            }
            catch (InvalidOperationException ex)
            {
                LogHelper.Warning(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sets the data callback on every HID endpoint of the current list.
        /// </summary>
        public void RegisterHIDCallBack(HIDSDK.CmValueEventCallbackHIDData callback)
        {
            foreach (HIDDeviceInfo hid in GetHIDDeviceList())
            {
                WithValue(callback, ptr => HIDSDK.CmSetHIDEndpointEventCallback(hidSdkObj, hid.hidEndpointObj, ptr));
            }
        }

        public void SetHIDEventCallbackValue(HIDSDK.CmValueEventCallbackHIDRemovalArrival callback)
        {
            WithValue(callback, ptr => HIDSDK.CmSetEventCallbackHIDRemovalArrival(hidSdkObj, ptr));
        }
        #endregion

        #region Devices
        /// <summary>
        /// Reads every HID endpoint and every audio endpoint afresh; a jack gets the HID
        /// interfaces of its own USB device, matched by USB device instance ID.
        /// </summary>
        public void RebuildAllDeviceList()
        {
            var hidList = new List<HIDDeviceInfo>();
            int count = 0;
            if (hidSdkObj != IntPtr.Zero && HIDSDK.CmRebuildDeviceList(hidSdkObj) == HIDSDK.CmErr.CE_OK)
            {
                HIDSDK.CmGetHIDEndpointCount(hidSdkObj, ref count);
            }
            for (int i = 0; i < count; i++)
            {
                IntPtr hidObj = IntPtr.Zero;
                if (HIDSDK.CmGetHIDEndpointByIndex(hidSdkObj, i, ref hidObj) != HIDSDK.CmErr.CE_OK)
                {
                    continue;
                }
                hidList.Add(new HIDDeviceInfo()
                {
                    vendorID = GetHIDInt(hidObj, "VID"),
                    productID = GetHIDInt(hidObj, "PID"),
                    usbDeviceInstanceID = GetHIDString(hidObj, "USBDeviceInstanceID"),
                    revisionNumber = GetHIDInt(hidObj, "RevisionNumber"),
                    inputReportByteLength = GetHIDInt(hidObj, "InputReportByteLength"),
                    outputReportByteLength = GetHIDInt(hidObj, "OutputReportByteLength"),
                    featureReportByteLength = GetHIDInt(hidObj, "FeatureReportByteLength"),
                    hidEndpointObj = hidObj,
                    isSupportCM108HID = GetHIDInt(hidObj, "IsSupportCM108HID") == 1,
                    isSupportXearHID = GetHIDInt(hidObj, "IsSupportXearHID") == 1,
                    isSupportXearLED = GetHIDInt(hidObj, "IsSupportXearLED") == 1,
                    isSupportHeadTrackingHID = GetHIDInt(hidObj, "IsSupportHeadTrackingHID") == 1,
                    supportedHIDEffect = GetHIDBytes(hidObj, "SupportedHIDEffect"),
                });
            }

            var jackList = new List<JackDeviceInfo>();
            (Guid, IntPtr) headTracking = (Guid.Empty, IntPtr.Zero);
            GetAudioEndpoints(out Guid[] audEndptUIDs, out _);
            foreach (Guid uid in audEndptUIDs)
            {
                var jack = new JackDeviceInfo()
                {
                    audEndptUID = uid,
                    displayName = GetString(uid, "DisplayName"),
                    controllerDisplayName = GetString(uid, "ControllerDisplayName"),
                    dataFlow = (CmDataFlow)GetInt(uid, "DataFlow"),
                    jackType = (CmJackType)GetInt(uid, "JackType"),
                    endpointID = GetString(uid, "EndpointID"),
                    instanceID = GetString(uid, "InstanceID"),
                    usbVendorID = GetInt(uid, "USBVendorID"),
                    usbProductID = GetInt(uid, "USBProductID"),
                    usbDeviceInstanceID = GetString(uid, "USBDeviceInstanceID"),
                    driverVersion = GetString(uid, "DriverVersion"),
                    usbRevisionNumber = GetString(uid, "USBRevisionNumber"),
                    channelCount = GetInt(uid, "ChannelCount"),
                    string50 = GetString(uid, "String50"),
                };
                if (GetProperty(uid, "SupportedLicenseCategory", out CmLicenseCategory[] categories, out _))
                {
                    jack.licenseCategoryList.AddRange(categories);
                }

                foreach (HIDDeviceInfo hid in hidList.Where(x => x.usbDeviceInstanceID != string.Empty && string.Equals(x.usbDeviceInstanceID, jack.usbDeviceInstanceID, StringComparison.OrdinalIgnoreCase)))
                {
                    if (hid.isSupportXearHID) jack.ZalreRelHIDObj = hid.hidEndpointObj;
                    if (hid.isSupportCM108HID) jack.ZalreRel108HIDObj = hid.hidEndpointObj;
                    if (hid.isSupportXearLED) jack.ZalreRelLEDObj = hid.hidEndpointObj;
                    if (hid.isSupportHeadTrackingHID) jack.HeadTrackingHIDObj = hid.hidEndpointObj;
                }

                if (headTracking.Item1 == Guid.Empty && jack.dataFlow == CmDataFlow.CDF_Render && jack.licenseCategoryList.Contains(CmLicenseCategory.CLC_HeadTracking))
                {
                    headTracking = (uid, jack.HeadTrackingHIDObj);
                }
                jackList.Add(jack);
            }

            lock (deviceLock)
            {
                hidDeviceList = hidList;
                deviceList = jackList;
                headtrackingDevice = headTracking;
            }
        }

        public List<JackDeviceInfo> GetDeviceList()
        {
            lock (deviceLock)
            {
                return new List<JackDeviceInfo>(deviceList);
            }
        }

        public List<HIDDeviceInfo> GetHIDDeviceList()
        {
            lock (deviceLock)
            {
                return new List<HIDDeviceInfo>(hidDeviceList);
            }
        }

        /// <summary>
        /// The jacks one of whose HID interfaces is hidObj; null when there are none.
        /// </summary>
        public List<JackDeviceInfo> FindJacksByHID(IntPtr hidObj)
        {
            List<JackDeviceInfo> jacks = GetDeviceList().FindAll(x => hidObj != IntPtr.Zero &&
                (x.ZalreRelHIDObj == hidObj || x.ZalreRel108HIDObj == hidObj || x.ZalreRelLEDObj == hidObj || x.HeadTrackingHIDObj == hidObj));
            return jacks.Count > 0 ? jacks : null;
        }

        /// <summary>
        /// A device of ours has a model string or more than one effect category, the same test
        /// the consoles use for their border.
        /// </summary>
        public bool IsAnyZalreRelDevice()
        {
            return GetDeviceList().Exists(x => x.string50 != string.Empty || x.licenseCategoryList.Count > 1);
        }
        #endregion

        #region HID actions
        /// <summary>
        /// Host-to-device reports. ED &lt;HIDEfect&gt; &lt;0|1&gt; switches an effect; the same
        /// ED &lt;HIDEfect&gt; comes back when a button on the device changed one. 55 65 asks the
        /// head-tracking interface for the battery, answered as 55 65 &lt;percent&gt; &lt;state&gt;.
        /// 55 6F C9 recenters it. 55 A0 &lt;0|1&gt; switches the LED, 55 A1 &lt;mode&gt;
        /// &lt;speed&gt; &lt;size&gt; sets its mode, 55 A2 &lt;size&gt; then size R G B triples
        /// gives its colours.
        /// </summary>
        private const byte reportID_XearHID = 0xED;
        private const byte reportID_HeadTracking = 0x55;
        private const byte htBatteryID = 0x65;
        private const byte htCommandID = 0x6F;
        private const byte htRecenter = 0xC9;
        private const byte ledStatusID = 0xA0;
        private const byte ledModeID = 0xA1;
        private const byte ledColorID = 0xA2;

        /// <summary>
        /// The SDK properties whose on/off state the device's HID interface mirrors.
        /// </summary>
        private static readonly Dictionary<string, HIDEfect> hidEffectProperties = new Dictionary<string, HIDEfect>
        {
            { "Enable_CONLAB_HPSPK_LFX", HIDEfect.conThearter },
            { "AI_Playback_NR_Enable", HIDEfect.aiModelSetting },
            { "AI_NR_Enable", HIDEfect.aiModelSetting },
            { "Enable_SS_LFX", HIDEfect.virtualSound },
            { "HeadTracking_Enable", HIDEfect.headTracking },
        };

        /// <summary>
        /// Mirrors an effect's on/off state to the device of the endpoint.
        /// </summary>
        public void SetHIDStatus(Guid audEndptUID, string prop, byte value)
        {
            JackDeviceInfo jack = GetDeviceList().Find(x => x.audEndptUID == audEndptUID);
            if (jack != null)
            {
                SetHIDStatus(jack.ZalreRelHIDObj, prop, value);
            }
        }

        /// <summary>
        /// Properties the HID interface has no effect code for are not sent.
        /// </summary>
        public void SetHIDStatus(IntPtr hidObj, string prop, byte value)
        {
            if (hidObj != IntPtr.Zero && prop != null && hidEffectProperties.TryGetValue(prop, out HIDEfect efx))
            {
                SendReport(hidObj, reportID_XearHID, (byte)efx, value);
            }
        }

        public byte[] GetSupportedList(IntPtr hidObj)
        {
            return GetHIDDeviceList().Find(x => x.hidEndpointObj == hidObj)?.supportedHIDEffect ?? new byte[0];
        }

        /// <summary>
        /// True when the request was sent; the answer arrives later through the HID data callback.
        /// </summary>
        public bool RequestBattery(IntPtr hidObj)
        {
            return hidObj != IntPtr.Zero && SendReport(hidObj, reportID_HeadTracking, htBatteryID);
        }

        /// <summary>
        /// A status or battery report from the device shows that its HID link is alive.
        /// </summary>
        public void UpdateDeviceStatus(byte status)
        {
            LogHelper.Debug($"Device status: 0x{status:X2}");
            UpdateDeviceStatus();
        }

        public void UpdateDeviceStatus()
        {
            lastHIDTime = Environment.TickCount;
        }

        public bool HeadTrackingReset()
        {
            IntPtr hidObj = headtrackingDevice.hidObj;
            return hidObj != IntPtr.Zero && SendReport(hidObj, reportID_HeadTracking, htCommandID, htRecenter);
        }

        /// <summary>
        /// A button on the device switched the effect of the given code: the matching SDK
        /// property of each jack of that device follows, which raises the effect event the
        /// screens refresh on.
        /// </summary>
        public void OnHID_PropertyChanged(IntPtr hidObj, byte code)
        {
            foreach (JackDeviceInfo jack in FindJacksByHID(hidObj) ?? new List<JackDeviceInfo>())
            {
                foreach (string prop in hidEffectProperties.Where(x => (byte)x.Value == code).Select(x => x.Key))
                {
                    ToggleProperty(jack.audEndptUID, prop);
                }
            }
        }

        /// <summary>
        /// The 7.1 button of the device toggles the speaker shifter of its jacks, and the device
        /// is told the new state.
        /// </summary>
        public void OnHID_PropertyChanged(IntPtr hidObj)
        {
            foreach (JackDeviceInfo jack in FindJacksByHID(hidObj) ?? new List<JackDeviceInfo>())
            {
                if (jack.licenseCategoryList.Contains(CmLicenseCategory.CLC_SpeakerShifter) && ToggleProperty(jack.audEndptUID, "Enable_SS_LFX", out int value))
                {
                    SetHIDStatus(jack.ZalreRelHIDObj, "Enable_SS_LFX", (byte)value);
                }
            }
        }

        private bool ToggleProperty(Guid audEndptUID, string prop) => ToggleProperty(audEndptUID, prop, out _);

        private bool ToggleProperty(Guid audEndptUID, string prop, out int value)
        {
            value = 0;
            if (!GetProperty(audEndptUID, prop, out int current, out _))
            {
                return false;
            }
            value = current == 1 ? 0 : 1;
            return SetProperty(audEndptUID, prop, value, out _);
        }
        #endregion

        #region Consoles
        public List<string> LoadAllOrder()
        {
            lock (settingsLock)
            {
                return configManager.LoadEndpointListOrder();
            }
        }

        public void SaveAllOrder(List<string> orderList)
        {
            lock (settingsLock)
            {
                configManager.SaveEndpointListOrder(orderList);
            }
        }

        /// <summary>
        /// -1 when never saved, 0 when hidden, 1 when shown.
        /// </summary>
        public int LoadEndpointShow(string instanceID)
        {
            lock (settingsLock)
            {
                return configManager.LoadEndpointListShow().TryGetValue(instanceID, out int show) ? show : -1;
            }
        }

        public void SaveEndpointShow(string instanceID, bool isShow)
        {
            lock (settingsLock)
            {
                var showList = configManager.LoadEndpointListShow();
                showList[instanceID] = isShow ? 1 : 0;
                configManager.SaveEndpointListShow(showList);
            }
        }
        #endregion

        #region Guide, hotkey, head tracking, firmware
        public bool LoadIsDisableMainGuide()
        {
            return configManager.jsonTempConfig.DisableMainGuide == 1;
        }

        public void SaveIsDisableMainGuide(bool isDisable)
        {
            configManager.jsonTempConfigAutoSave.Update(config => config.DisableMainGuide = isDisable ? 1 : 0);
        }

        public bool LoadHotKey()
        {
            return configManager.jsonHeadTrackingConfig.HotKey == 1;
        }

        public void LoadRecenterConfig(ref double detectTime, ref double calibrationGain, ref double calibrationThreshold, ref double proportionGain, ref bool isAutoReset)
        {
            JsonHeadTrackingConfig config = configManager.jsonHeadTrackingConfig;
            detectTime = config.DetectionTime;
            calibrationGain = config.FadingTime;
            calibrationThreshold = config.YawShiftThreshold;
            proportionGain = config.YawPathThreshold;
            isAutoReset = config.AutoReset == 1;
        }

        public string LoadTestSoundFileName()
        {
            return configManager.jsonHeadTrackingConfig.TestSound;
        }

        public int LoadFWUpdateVid()
        {
            return Convert.ToInt32(configManager.jsonHeadTrackingConfig.FWVid, 16);
        }

        public int LoadFWUpdatePid()
        {
            return Convert.ToInt32(configManager.jsonHeadTrackingConfig.FWPid, 16);
        }
        #endregion

        #region Effects
        /// <summary>
        /// The property that switches each effect category on and off.
        /// </summary>
        private static readonly Dictionary<CmLicenseCategory, string> enableProperties = new Dictionary<CmLicenseCategory, string>
        {
            { CmLicenseCategory.CLC_AIMagicVoice, "AI_MagicVoice_Enable" },
            { CmLicenseCategory.CLC_Compressor, "Enable_COMPRESSOR_GFX" },
            { CmLicenseCategory.CLC_EnvironmentEffects, "Enable_RFX_GFX" },
            { CmLicenseCategory.CLC_Equalizer10Bands, "Enable_EQ_LFX" },
            { CmLicenseCategory.CLC_HeadTracking, "HeadTracking_Enable" },
            { CmLicenseCategory.CLC_LDR, "Enable_LDR_GFX" },
            { CmLicenseCategory.CLC_NoiseGate, "Enable_NOISEGATE_GFX" },
            { CmLicenseCategory.CLC_NoiseReduction, "Enable_NR_GFX" },
            { CmLicenseCategory.CLC_SpeakerShifter, "Enable_SS_LFX" },
            { CmLicenseCategory.CLC_SurroundMax, "Enable_Channel_COPY_LFX" },
            { CmLicenseCategory.CLC_XearAudioBrilliant, "Enable_AUDIOBRILLIANT_LFX" },
            { CmLicenseCategory.CLC_XearDynamicBass, "Enable_VIRTUALBASS_LFX" },
            { CmLicenseCategory.CLC_XearSingFX_Echo, "Enable_MICECHO" },
            { CmLicenseCategory.CLC_XearSingFX_KeyShifting, "Enable_KEYSHIFT_GFX" },
            { CmLicenseCategory.CLC_XearSingFX_MagicVoice, "Enable_MAGICVOICE" },
            { CmLicenseCategory.CLC_XearSingFX_VocalFading, "Enable_VOCALCANCEL_GFX" },
            { CmLicenseCategory.CLC_XearSmartVolume, "Enable_ADAPTIVEVOLUME_GFX" },
            { CmLicenseCategory.CLC_XearSurroundHeadphone, "Enable_CONLAB_HPSPK_LFX" },
            { CmLicenseCategory.CLC_XearVoiceClarity, "Enable_VOICECLARITY_LFX" },
        };

        /// <summary>
        /// Gives "" for a category with no switch.
        /// </summary>
        public void GetPropertyKeyName(CmDataFlow dataFlow, CmLicenseCategory category, ref string propertyName)
        {
            if (category == CmLicenseCategory.CLC_AINoiseReduction)
            {
                propertyName = dataFlow == CmDataFlow.CDF_Render ? "AI_Playback_NR_Enable" : "AI_NR_Enable";
            }
            else
            {
                propertyName = enableProperties.TryGetValue(category, out string name) ? name : string.Empty;
            }
        }

        /// <summary>
        /// The order effects are shown in. Noise gate, compressor and LDR have no place of their
        /// own: the recording effect switches them.
        /// </summary>
        private static readonly CmLicenseCategory[] effectDisplayOrder =
        {
            CmLicenseCategory.CLC_AIMagicVoice,
            CmLicenseCategory.CLC_Equalizer10Bands,
            CmLicenseCategory.CLC_SpeakerShifter,
            CmLicenseCategory.CLC_XearSurroundHeadphone,
            CmLicenseCategory.CLC_HeadTracking,
            CmLicenseCategory.CLC_EnvironmentEffects,
            CmLicenseCategory.CLC_SurroundMax,
            CmLicenseCategory.CLC_XearDynamicBass,
            CmLicenseCategory.CLC_XearAudioBrilliant,
            CmLicenseCategory.CLC_XearVoiceClarity,
            CmLicenseCategory.CLC_XearSmartVolume,
            CmLicenseCategory.CLC_AINoiseReduction,
            CmLicenseCategory.CLC_NoiseReduction,
            CmLicenseCategory.CLC_XearSingFX_KeyShifting,
            CmLicenseCategory.CLC_XearSingFX_VocalFading,
            CmLicenseCategory.CLC_XearSingFX_Echo,
            CmLicenseCategory.CLC_XearSingFX_MagicVoice,
        };

        public void GetOrderedSupportedEffectList(JackDeviceInfo devInfo, ref List<CmLicenseCategory> orderedList)
        {
            orderedList = effectDisplayOrder.Where(devInfo.licenseCategoryList.Contains).ToList();
        }
        #endregion

        #region Profiles
        public List<ProfileConfig> ProfileCollection { get; private set; }

        public string CurrentProfileName => configManager.jsonTempConfig.CurrentProfileName;

        /// <summary>
        /// Set when a live value left the current profile's, cleared when a profile is applied.
        /// </summary>
        public bool isProfileChanged { get; private set; }

        private const string DefaultProfileName = "Default";

        /// <summary>
        /// Template keys other than the enable keys (which are category names without CLC_) and
        /// the speaker keys, with the property each maps to.
        /// </summary>
        private static readonly Dictionary<string, string> profileValueProperties = new Dictionary<string, string>
        {
            { "XearDynamicBass_Level", "VIRTUALBASS_Level" },
            { "XearDynamicBass_Freq", "VIRTUALBASS_CutOffFrequency" },
            { "XearAudioBrilliant_Level", "AUDIOBRILLIANT_LEVEL" },
            { "XearVoiceClarity_Level", "VOICECLARITY_LEVEL" },
            { "XearVoiceClarity_NSLevel", "VOICECLARITY_NOISESUPP_LEVEL" },
            { "XearSmartVolume_Level", "ADAPTIVEVOLUME_LEVEL" },
            { "XearSmartVolume_Mode", "ADAPTIVEVOLUME_MODE" },
            { "XearSingFX_KeyShifting_Level", "KEYSHIFT_LEVEL" },
            { "XearSingFX_VocalFading_Level", "VOCALCANCEL_LEVEL" },
            { "XearSingFX_Echo_Level", "MICECHO_Level" },
            { "XearSingFX_MagicVoice_Mode", "MagicVoice_Selection" },
            { "EnvironmentEffects_Mode", "RFX_ENVIRONMENT" },
            { "EnvironmentEffects_Room", "RFX_ROOMSIZE" },
            { "XearSurroundHeadphone_Mode", "CONLAB_HPSPK_MODE" },
            { "XearSurroundHeadphone_Room", "CONLAB_HPSPK_ROOMSIZE" },
            { "HeadTracking_Reverb", "HeadTracking_Reverb_Enable" },
            { "NoiseReduction_Level", "NR_LEVEL" },
            { "EqBnad1", "EQ_BAND1" },
            { "EqBnad2", "EQ_BAND2" },
            { "EqBnad3", "EQ_BAND3" },
            { "EqBnad4", "EQ_BAND4" },
            { "EqBnad5", "EQ_BAND5" },
            { "EqBnad6", "EQ_BAND6" },
            { "EqBnad7", "EQ_BAND7" },
            { "EqBnad8", "EQ_BAND8" },
            { "EqBnad9", "EQ_BAND9" },
            { "EqBnad10", "EQ_BAND10" },
        };

        /// <summary>
        /// Profiles keep a speaker's distance as the gain SpeakerButton shows; the device takes
        /// the distance of this table.
        /// </summary>
        private static readonly Dictionary<int, int> speakerGainDistance = new Dictionary<int, int>
        {
            { -13, 50 }, { -12, 47 }, { -11, 44 }, { -10, 42 }, { -9, 40 }, { -8, 37 }, { -7, 35 }, { -6, 33 }, { -5, 31 },
            { -4, 30 }, { -3, 28 }, { -2, 26 }, { -1, 25 }, { 0, 24 }, { 1, 22 }, { 2, 21 }, { 3, 20 }, { 4, 19 },
        };

        /// <summary>
        /// The device property of a template key for a data flow, or null when the key maps to
        /// none.
        /// </summary>
        private string GetProfilePropertyName(CmDataFlow dataFlow, string key)
        {
            if (key.EndsWith("_ANGLE") || key.EndsWith("_DIST"))
            {
                return "SS_" + key;
            }
            if (key == "AINoiseReduction_Level")
            {
                return dataFlow == CmDataFlow.CDF_Render ? "AI_Playback_NR_Level" : "AI_NR_Level";
            }
            if (profileValueProperties.TryGetValue(key, out string name))
            {
                return name;
            }
            string enableName = null;
            if (Enum.TryParse("CLC_" + key, out CmLicenseCategory category))
            {
                GetPropertyKeyName(dataFlow, category, ref enableName);
            }
            return string.IsNullOrEmpty(enableName) ? null : enableName;
        }

        /// <summary>
        /// Speaker angles are front-zero in a profile and front-180 on the device; distances are
        /// gains in a profile.
        /// </summary>
        private static int ProfileToDevice(string key, int value)
        {
            if (key.EndsWith("_ANGLE")) return value + 180;
            if (key.EndsWith("_DIST")) return speakerGainDistance.TryGetValue(value, out int distance) ? distance : speakerGainDistance[-4];
            return value;
        }

        private static int DeviceToProfile(string key, int value)
        {
            if (key.EndsWith("_ANGLE")) return value - 180;
            if (key.EndsWith("_DIST")) return speakerGainDistance.FirstOrDefault(x => x.Value == value, new KeyValuePair<int, int>(-4, 0)).Key;
            return value;
        }

        private static Dictionary<string, JToken> GetTemplateProperties(ProfileTemplate template, CmDataFlow dataFlow)
        {
            return dataFlow == CmDataFlow.CDF_Render ? template.playbackProperties : template.captureProperties;
        }

        private ProfileConfig FindProfile(string profileName)
        {
            lock (settingsLock)
            {
                return ProfileCollection.Find(x => x.profileName == profileName);
            }
        }

        /// <summary>
        /// Applies the profile to every connected device it has a template for, by VID and PID:
        /// playback keys to render jacks, capture keys to capture jacks. An unknown name changes
        /// nothing.
        /// </summary>
        public void ProfileChanged(string profileName)
        {
            ProfileConfig profile = FindProfile(profileName);
            if (profile == null)
            {
                LogHelper.Warning("Unknown profile: " + profileName);
                return;
            }

            foreach (JackDeviceInfo jack in GetDeviceList())
            {
                ProfileTemplate template = profile.templates.Find(x => x.vendorID == jack.usbVendorID && x.productID == jack.usbProductID);
                if (template == null)
                {
                    continue;
                }
                foreach (var item in GetTemplateProperties(template, jack.dataFlow))
                {
                    string prop = GetProfilePropertyName(jack.dataFlow, item.Key);
                    if (prop != null && item.Value.Type == JTokenType.Integer)
                    {
                        SetProperty(jack.audEndptUID, prop, ProfileToDevice(item.Key, (int)item.Value), out _);
                    }
                }
            }

            configManager.jsonTempConfigAutoSave.Update(config => config.CurrentProfileName = profileName);
            iniMagicVoice2.Write("ProfileName", profileName, "Settings");
            isProfileChanged = false;
        }

        /// <summary>
        /// True when the live value of the property differs from the current profile's; false
        /// when they agree or no template maps the property.
        /// </summary>
        public bool CheckProfileChanged(Guid audEndptUID, string propertyName)
        {
            JackDeviceInfo jack = GetDeviceList().Find(x => x.audEndptUID == audEndptUID);
            ProfileTemplate template = FindProfile(CurrentProfileName)?.templates.Find(x => jack != null && x.vendorID == jack.usbVendorID && x.productID == jack.usbProductID);
            if (template == null)
            {
                return false;
            }

            foreach (var item in GetTemplateProperties(template, jack.dataFlow))
            {
                if (GetProfilePropertyName(jack.dataFlow, item.Key) == propertyName &&
                    item.Value.Type == JTokenType.Integer &&
                    GetProperty(audEndptUID, propertyName, out int value, out _) &&
                    DeviceToProfile(item.Key, value) != (int)item.Value)
                {
                    isProfileChanged = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A new profile holding the connected devices' current values; it becomes the current
        /// profile.
        /// </summary>
        public void AddNewProfile(string profileName)
        {
            var profile = new ProfileConfig() { profileName = profileName };
            foreach (JackDeviceInfo jack in GetDeviceList())
            {
                ProfileTemplate template = profile.templates.Find(x => x.vendorID == jack.usbVendorID && x.productID == jack.usbProductID);
                if (template == null)
                {
                    template = new ProfileTemplate() { vendorID = jack.usbVendorID, productID = jack.usbProductID };
                    profile.templates.Add(template);
                }
                Dictionary<string, JToken> properties = GetTemplateProperties(template, jack.dataFlow);
                foreach (string key in properties.Keys.ToList())
                {
                    string prop = GetProfilePropertyName(jack.dataFlow, key);
                    if (prop != null && GetProperty(jack.audEndptUID, prop, out int value, out _))
                    {
                        properties[key] = DeviceToProfile(key, value);
                    }
                }
            }

            lock (settingsLock)
            {
                ProfileCollection.Add(profile);
                SaveProfiles();
            }
            configManager.jsonTempConfigAutoSave.Update(config => config.CurrentProfileName = profileName);
            iniMagicVoice2.Write("ProfileName", profileName, "Settings");
            isProfileChanged = false;
        }

        /// <summary>
        /// False for an unknown name or a built-in profile. Deleting the current profile applies
        /// Default.
        /// </summary>
        public bool DeleteProfile(string profileName)
        {
            ProfileConfig profile = FindProfile(profileName);
            if (profile == null || IsBuiltInProfile(profileName))
            {
                return false;
            }
            lock (settingsLock)
            {
                ProfileCollection.Remove(profile);
                SaveProfiles();
            }
            if (profileName == CurrentProfileName)
            {
                ProfileChanged(DefaultProfileName);
            }
            return true;
        }

        /// <summary>
        /// False for an unknown or built-in old name, or a new name that is empty or taken.
        /// </summary>
        public bool RenameProfile(string oldName, string newName)
        {
            ProfileConfig profile = FindProfile(oldName);
            if (profile == null || IsBuiltInProfile(oldName) || string.IsNullOrWhiteSpace(newName) || FindProfile(newName) != null)
            {
                return false;
            }
            lock (settingsLock)
            {
                profile.profileName = newName;
                SaveProfiles();
            }
            return true;
        }

        /// <summary>
        /// False when the file holds no profile name or its name is already taken.
        /// </summary>
        public bool ImportProfile(string importPath)
        {
            ProfileConfig profile = configManager.ImportProfile(importPath);
            if (string.IsNullOrWhiteSpace(profile.profileName) || FindProfile(profile.profileName) != null)
            {
                return false;
            }
            lock (settingsLock)
            {
                ProfileCollection.Add(profile);
                SaveProfiles();
            }
            return true;
        }

        public bool ExportProfile(string profileName, string exportPath)
        {
            ProfileConfig profile = FindProfile(profileName);
            if (profile == null)
            {
                return false;
            }
            configManager.ExportProfile(profile, exportPath);
            return true;
        }

        /// <summary>
        /// Auto-switch entries bound to the deleted profile switch to Default from now on.
        /// </summary>
        public void BindProfileToDefault(string deletedProfileName)
        {
            lock (settingsLock)
            {
                AutoSwitchCollection.FindAll(x => x.bindingProfileName == deletedProfileName).ForEach(x => x.bindingProfileName = DefaultProfileName);
                configManager.SaveAutoSwitch(AutoSwitchCollection);
            }
        }

        /// <summary>
        /// The names of the built-in profiles shipped in DefaultProfiles.json.
        /// </summary>
        public List<string> LoadDefaultProfile()
        {
            return configManager.LoadDefaultProfile().Select(x => x.profileName).ToList();
        }

        private bool IsBuiltInProfile(string profileName)
        {
            return profileName == DefaultProfileName || LoadDefaultProfile().Contains(profileName);
        }

        /// <summary>
        /// Default first, then the other built-ins, then the user's profiles from Profiles.json.
        /// </summary>
        private void LoadProfiles()
        {
            List<ProfileConfig> profiles = configManager.LoadDefaultProfile();
            if (!profiles.Exists(x => x.profileName == DefaultProfileName))
            {
                profiles.Insert(0, new ProfileConfig() { profileName = DefaultProfileName });
            }
            profiles.AddRange(configManager.LoadProfile().Where(x => !profiles.Exists(p => p.profileName == x.profileName)));
            ProfileCollection = profiles;
        }

        private void SaveProfiles()
        {
            configManager.SaveProfile(ProfileCollection.Where(x => !IsBuiltInProfile(x.profileName)).ToList());
        }
        #endregion

        #region Auto switch
        public List<AutoSwitchTemplate> AutoSwitchCollection { get; private set; }

        public void AddNewAutoSwitchConfig(AutoSwitchTemplate template)
        {
            lock (settingsLock)
            {
                AutoSwitchCollection.Add(template);
            }
        }

        public void SaveAutoSwitchConfig()
        {
            lock (settingsLock)
            {
                configManager.SaveAutoSwitch(AutoSwitchCollection);
            }
        }

        public void DeleteAutoSwitchConfig(AutoSwitchTemplate template)
        {
            lock (settingsLock)
            {
                AutoSwitchCollection.Remove(template);
                configManager.SaveAutoSwitch(AutoSwitchCollection);
            }
        }

        public string LoadAutoSwitchIcon(string icon)
        {
            return Path.Combine(configManager.GetAutoSwitchIconPath(), icon);
        }

        public void SaveAutoSwitchIconAsPng(ImageSource imageSource, string fileName)
        {
            if (imageSource is BitmapSource bitmap)
            {
                Directory.CreateDirectory(configManager.GetAutoSwitchIconPath());
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using FileStream stream = File.Create(LoadAutoSwitchIcon(fileName));
                encoder.Save(stream);
            }
        }
        #endregion

        #region Language
        private const string SystemLanguage = "System";
        private const string FallbackLanguage = "en-US";

        /// <summary>
        /// Language id to display name, for "System" and each language whose string dictionary
        /// ships.
        /// </summary>
        public Dictionary<string, string> existLanguages;

        /// <summary>
        /// Raised with the path of the string dictionary to show.
        /// </summary>
        public event Action<string> LanguageChanged;

        public string GetCurrentLang()
        {
            return configManager.jsonTempConfig.Language;
        }

        /// <summary>
        /// Saves the choice, then hands on the dictionary to show: "System" follows the Windows UI
        /// language, and a language with no dictionary falls back to English.
        /// </summary>
        public void ChangeLanguage(string language)
        {
            configManager.jsonTempConfigAutoSave.Update(config => config.Language = language);

            string id = language == SystemLanguage ? CultureInfo.CurrentUICulture.Name : language;
            if (id == SystemLanguage || !existLanguages.ContainsKey(id))
            {
                id = FallbackLanguage;
            }
            LanguageChanged?.Invoke(GetLanguageFilePath(id));
        }

        private string GetLanguageFilePath(string language)
        {
            return Path.Combine(appConfigPath, "Resources", "Language", language + ".xaml");
        }
        #endregion

        #region LED
        /// <summary>
        /// The colour pattern of the blink mode, one channel per array; blackColor is all off.
        /// </summary>
        public byte[] redColor = new byte[LEDArraySize];
        public byte[] greenColor = new byte[LEDArraySize];
        public byte[] blueColor = new byte[LEDArraySize];
        public byte[] blackColor = new byte[LEDArraySize];

        private const int LEDArraySize = 128;

        public bool SetLEDStatus(IntPtr hidObj, bool enable)
        {
            return SendReport(hidObj, reportID_HeadTracking, ledStatusID, (byte)(enable ? 1 : 0));
        }

        /// <summary>
        /// Mode 0 static, 1 blink, 2 breathe, 3 heartbeat; arraySize is the number of colours
        /// that follow.
        /// </summary>
        public bool SetLEDMode(IntPtr hidObj, int arraySize, int mode, int speed)
        {
            return SendReport(hidObj, reportID_HeadTracking, ledModeID, (byte)mode, (byte)speed, (byte)arraySize);
        }

        public bool SetLEDColorArray(IntPtr hidObj, byte r, byte g, byte b)
        {
            return SetLEDColorArray(hidObj, 1, new[] { r }, new[] { g }, new[] { b });
        }

        public bool SetLEDColorArray(IntPtr hidObj, int size, byte[] r, byte[] g, byte[] b)
        {
            var report = new List<byte> { reportID_HeadTracking, ledColorID, (byte)size };
            for (int i = 0; i < size; i++)
            {
                report.AddRange(new[] { r[i], g[i], b[i] });
            }
            return SendReport(hidObj, report.ToArray());
        }

        public void LoadLED(IntPtr hidObj, ref bool enable, ref byte r, ref byte g, ref byte b, ref int mode, ref int speed)
        {
            JsonLEDConfig led = LoadLEDConfig(hidObj);
            enable = led.Enable == 1;
            r = (byte)led.ColorR;
            g = (byte)led.ColorG;
            b = (byte)led.ColorB;
            mode = led.Mode;
            speed = led.Speed;
        }

        public void LoadLED(IntPtr hidObj, ref byte r, ref byte g, ref byte b)
        {
            JsonLEDConfig led = LoadLEDConfig(hidObj);
            r = (byte)led.ColorR;
            g = (byte)led.ColorG;
            b = (byte)led.ColorB;
        }

        public void SaveLED(IntPtr hidObj, bool enable)
        {
            UpdateLEDConfig(hidObj, led => led.Enable = enable ? 1 : 0);
        }

        public void SaveLED(IntPtr hidObj, byte r, byte g, byte b)
        {
            UpdateLEDConfig(hidObj, led => { led.ColorR = r; led.ColorG = g; led.ColorB = b; });
        }

        public void SaveLED(IntPtr hidObj, int mode, int speed)
        {
            UpdateLEDConfig(hidObj, led => { led.Mode = mode; led.Speed = speed; });
        }

        /// <summary>
        /// The handle changes every run, so LED settings are kept under the device's USB instance
        /// ID and VID/PID.
        /// </summary>
        private string GetLEDKey(IntPtr hidObj)
        {
            HIDDeviceInfo hid = GetHIDDeviceList().Find(x => x.hidEndpointObj == hidObj);
            return hid == null ? string.Empty : $"0x{hid.vendorID:X4}_0x{hid.productID:X4}_{hid.usbDeviceInstanceID}";
        }

        private JsonLEDConfig LoadLEDConfig(IntPtr hidObj)
        {
            lock (settingsLock)
            {
                return configManager.LoadLED().TryGetValue(GetLEDKey(hidObj), out JsonLEDConfig led) ? led : new JsonLEDConfig();
            }
        }

        private void UpdateLEDConfig(IntPtr hidObj, Action<JsonLEDConfig> update)
        {
            lock (settingsLock)
            {
                Dictionary<string, JsonLEDConfig> ledConfigs = configManager.LoadLED();
                string key = GetLEDKey(hidObj);
                if (!ledConfigs.TryGetValue(key, out JsonLEDConfig led))
                {
                    led = new JsonLEDConfig();
                    ledConfigs[key] = led;
                }
                update(led);
                configManager.SaveLED(ledConfigs);
            }
        }
        #endregion

        #region SDK helpers
        private static string GetString(Guid audEndptUID, string name)
        {
            return GetProperty(audEndptUID, name, out string value, out _) && value != null ? value : string.Empty;
        }

        private static int GetInt(Guid audEndptUID, string name)
        {
            return GetProperty(audEndptUID, name, out int value, out _) ? value : 0;
        }

        /// <summary>
        /// Places a Cm value struct in unmanaged memory for one HID call.
        /// </summary>
        private static HIDSDK.CmErr WithValue<T>(T value, Func<IntPtr, HIDSDK.CmErr> call) where T : struct
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                return call(ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Reads a HID property into a Cm value struct; the struct comes back unchanged when the
        /// property cannot be read.
        /// </summary>
        private T GetHIDValue<T>(IntPtr hidObj, string name, T value) where T : struct
        {
            WithValue(value, ptr =>
            {
                HIDSDK.CmErr err = HIDSDK.CmGetProperty(hidSdkObj, hidObj, name, ptr);
                if (err == HIDSDK.CmErr.CE_OK)
                {
                    value = Marshal.PtrToStructure<T>(ptr);
                }
                return err;
            });
            return value;
        }

        private int GetHIDInt(IntPtr hidObj, string name)
        {
            return GetHIDValue(hidObj, name, new HIDSDK.CmValueINT32()).value;
        }

        private string GetHIDString(IntPtr hidObj, string name)
        {
            return GetHIDValue(hidObj, name, new HIDSDK.CmValueString() { value = string.Empty }).value ?? string.Empty;
        }

        /// <summary>
        /// Asks for the size first, then for the bytes; empty when the property cannot be read.
        /// </summary>
        internal byte[] GetHIDBytes(IntPtr hidObj, string name)
        {
            byte[] bytes = new byte[Math.Max(0, GetHIDValue(hidObj, name, new HIDSDK.CmValueVariableSizedArrayBYTE()).dataSize)];
            if (bytes.Length == 0)
            {
                return bytes;
            }

            IntPtr data = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                GetHIDValue(hidObj, name, new HIDSDK.CmValueVariableSizedArrayBYTE() { dataSize = bytes.Length, data = data });
                Marshal.Copy(data, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// Writes one output report to the HID interface.
        /// </summary>
        private bool SendReport(IntPtr hidObj, params byte[] report)
        {
            if (hidObj == IntPtr.Zero)
            {
                return false;
            }
            IntPtr data = Marshal.AllocHGlobal(report.Length);
            try
            {
                Marshal.Copy(report, 0, data, report.Length);
                return WithValue(new HIDSDK.CmValueVariableSizedArrayBYTE() { dataSize = report.Length, data = data },
                    ptr => HIDSDK.CmSetProperty(hidSdkObj, hidObj, "OutputReport", ptr)) == HIDSDK.CmErr.CE_OK;
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }
        #endregion
    }
}
