/*
 * Maps each kind of setting to a JSON file under one of two roots and reads or writes it through
 * one JsonConfigHelper. Files under the config path hold app settings, Path.json, head tracking,
 * language display names, default profiles and EQ presets. Files under the temp path hold temp
 * settings, endpoint order and visibility, LED, profiles, auto-switch entries, custom EQ and
 * per-device effect status. The constructor loads the app settings, temp settings and language
 * names at once, while head tracking settings load on first access and stay cached. Temp settings
 * live in an AutoSave wrapper that writes the file back on every Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Driver.Profiles;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.Driver.Settings
{
    public class ConfigManager
    {
        private string appConfigPath = string.Empty;
        private string appTempPath = string.Empty;
        private JsonConfigHelper configHelper;

        private JsonHeadTrackingConfig _jsonHeadTrackingConfig;

        private const string pathFileName = "Path.json";
        private const string appConfigFileName = "Settings.json";
        private const string headTrackingConfigFileName = "HeadTracking.json";
        /// <summary>
        /// Same file name as appConfigFileName; the two stay separate files only because one is
        /// joined to the temp path and the other to the config path.
        /// </summary>
        private const string tempConfigFileName = "Settings.json";
        private const string endpointListOrderFileName = "EndpointListOrder.json";
        private const string endpointListShowFileName = "EndpointListShow.json";
        private const string eqProfileFileName = "EQProfile.json";
        private const string ledFileName = "LED.json";
        private const string langDisplayName = "LanguageDisplayName.json";
        public JsonAppConfig jsonAppConfig { get; set; }

        private Dictionary<string, string> dictLangDisplay = new Dictionary<string, string>();
        public AutoSave<JsonTempConfig> jsonTempConfigAutoSave;
        /// <summary>
        /// The getter hands out the live instance, so edits made through it reach disk only at a
        /// later Update or Save. The setter copies just Language, DisableMainGuide and
        /// CurrentProfileName into that instance and saves at once; the assigned object itself is
        /// not kept and must not be null.
        /// </summary>
        public JsonTempConfig jsonTempConfig
        {
            get => jsonTempConfigAutoSave.Value;

            set
            {
                jsonTempConfigAutoSave.Update(tempConfig =>
                {
                    tempConfig.Language = value.Language;
                    tempConfig.DisableMainGuide = value.DisableMainGuide;
                    tempConfig.CurrentProfileName = value.CurrentProfileName;
                });
            }
        }
        public JsonHeadTrackingConfig jsonHeadTrackingConfig
        {
            get
            {
                // Load never returns null, so the file is read at most once, and later changes to
                // HeadTracking.json on disk are not seen by this instance.
                if (_jsonHeadTrackingConfig == null)
                {
                    _jsonHeadTrackingConfig = configHelper.Load<JsonHeadTrackingConfig>(GetAppConfigPath(headTrackingConfigFileName));
                }

                return _jsonHeadTrackingConfig;
            }
        }
        public Dictionary<string, string> GetLangDisplay()
        {
            return dictLangDisplay;
        }


        /// <summary>
        /// configHelper must exist before any Load call below. AutoSave creates the temp settings
        /// file with defaults if it is missing.
        /// </summary>
        public ConfigManager(string configPath, string tempPath)
        {
            appConfigPath = configPath;
            appTempPath = tempPath;

            configHelper = new JsonConfigHelper();

            jsonAppConfig = configHelper.Load<JsonAppConfig>(GetAppConfigPath(appConfigFileName));

            jsonTempConfigAutoSave = new AutoSave<JsonTempConfig>(
                GetTempConfigPath(tempConfigFileName),
                configHelper.Load<JsonTempConfig>,
                configHelper.Save);

            dictLangDisplay = LoadLangDisplay();

            // Path.json records the temp path only when it does not exist yet; an existing file
            // keeps its old value even if tempPath differs.
            if (!File.Exists(GetAppConfigPath(pathFileName)))
            {
                // write the default temp path
                JsonTempPathConfig pathCfg = new JsonTempPathConfig();
                pathCfg.Path = tempPath;
                configHelper.Save(GetAppConfigPath(pathFileName), pathCfg);
            }

        }

        /// <summary>
        /// Stores the order as numbered keys, e.g. ["A", "B"] becomes {"Device00": "A", "Device01":
        /// "B"}.
        /// </summary>
        public void SaveEndpointListOrder(List<string> deviceList)
        {
            var allPageDict = ListToIndexedDict(deviceList);
            configHelper.Save(GetTempConfigPath(endpointListOrderFileName), allPageDict);
        }

        public List<string> LoadEndpointListOrder()
        {
            // A missing or unreadable file gives an empty dictionary, so the result is an empty
            // list.
            var allPageDict = configHelper.Load<Dictionary<string, string>>(GetTempConfigPath(endpointListOrderFileName));

            return IndexedDictToList(allPageDict);
        }
        public void SaveEndpointListShow(Dictionary<string, int> deviceList)
        {
            configHelper.Save(GetTempConfigPath(endpointListShowFileName), deviceList);
        }

        public Dictionary<string, int> LoadEndpointListShow()
        {
            return configHelper.Load<Dictionary<string, int>>(GetTempConfigPath(endpointListShowFileName));
        }


        public void SaveEQPreset(List<JsonEQPreset> eqPreset)
        {
            configHelper.Save(GetEQPresetPath(), eqPreset);
        }

        public List<JsonEQPreset> LoadEQPreset()
        {
            return configHelper.Load<List<JsonEQPreset>>(GetEQPresetPath());
        }

        public void SaveEQCustom(List<JsonEQCustom> eqCustom)
        {
            configHelper.Save(GetEQCustomPath(), eqCustom);
        }

        public List<JsonEQCustom> LoadEQCustom()
        {
            return configHelper.Load<List<JsonEQCustom>>(GetEQCustomPath());
        }

        /// <summary>
        /// LED settings of every device, keyed by a device key that stays the same from run to
        /// run.
        /// </summary>
        public void SaveLED(Dictionary<string, JsonLEDConfig> ledConfigs)
        {
            configHelper.Save(GetTempConfigPath(ledFileName), ledConfigs);
        }

        public Dictionary<string, JsonLEDConfig> LoadLED()
        {
            return configHelper.Load<Dictionary<string, JsonLEDConfig>>(GetTempConfigPath(ledFileName));
        }

        private string GetAppConfigPath(string fileName)
        {
            return Path.Combine(appConfigPath, fileName);
        }

        private string GetTempConfigPath(string fileName)
        {
            return Path.Combine(appTempPath, fileName);
        }

        private string GetLangDisplayNamePath()
        {
            return Path.Combine(appConfigPath, "Resources", "Language", langDisplayName);
        }

        private Dictionary<string, string> LoadLangDisplay()
        {
            return configHelper.Load<Dictionary<string, string>>(GetLangDisplayNamePath());
        }

        public string GetDefaultProfilePath()
        {
            return Path.Combine(appConfigPath, "DefaultProfiles.json");
        }

        public string GetProfileConfigPath()
        {
            return Path.Combine(appTempPath, "Profiles.json");
        }

        public string GetAutoSwitchConfigPath()
        {
            return Path.Combine(appTempPath, "AutoSwitches.json");
        }

        public string GetAutoSwitchIconPath()
        {
            return Path.Combine(appTempPath, "AutoSwitchIcon");
        }

        public string GetEQPresetPath()
        {
            return Path.Combine(appConfigPath, "EQPreset.json");
        }

        public string GetEQCustomPath()
        {
            return Path.Combine(appTempPath, "EQCustom.json");
        }

        public string GetEffectStatusPath(JackDeviceInfo devInfo)
        {
            // One file per vendor, product and jack type, not per physical device, so two units of
            // the same model share settings; a default JackDeviceInfo gives
            // EffectStatus_0x0000_0x0000_ followed by its jack type.
            return Path.Combine(appTempPath, "EffectStatus", $"EffectStatus_0x{devInfo.usbVendorID:X4}_0x{devInfo.usbProductID:X4}_{devInfo.jackType}.json");
        }

        public List<ProfileConfig> LoadDefaultProfile()
        {
            return configHelper.Load<List<ProfileConfig>>(GetDefaultProfilePath());
        }

        public void SaveDefaultProfile(List<ProfileConfig> profileConfigs)
        {
            configHelper.Save(GetDefaultProfilePath(), profileConfigs);
        }

        public void SaveProfile(List<ProfileConfig> profileConfigs)
        {
            configHelper.Save(GetProfileConfigPath(), profileConfigs);
        }

        public List<ProfileConfig> LoadProfile()
        {
            return configHelper.Load<List<ProfileConfig>>(GetProfileConfigPath());
        }

        public void ExportProfile(ProfileConfig profile, string exportPath)
        {
            configHelper.Save(exportPath, profile);
        }

        public ProfileConfig ImportProfile(string importPath)
        {
            return configHelper.Load<ProfileConfig>(importPath);
        }

        public void SaveAutoSwitch(List<AutoSwitchTemplate> autoSwitchTemplates)
        {
            configHelper.Save(GetAutoSwitchConfigPath(), autoSwitchTemplates);
        }

        public List<AutoSwitchTemplate> LoadAutoSwitch()
        {
            return configHelper.Load<List<AutoSwitchTemplate>>(GetAutoSwitchConfigPath());
        }

        public void SaveEffectStatus(JackDeviceInfo devInfo, JsonEffectStatus effectStatus)
        {
            configHelper.Save(GetEffectStatusPath(devInfo), effectStatus);
        }

        public JsonEffectStatus LoadEffectStatus(JackDeviceInfo devInfo)
        {
            return configHelper.Load<JsonEffectStatus>(GetEffectStatusPath(devInfo));
        }


        // Convert List<string> to Dictionary with key format "Device00", "Device01", etc.
        private Dictionary<string, string> ListToIndexedDict(List<string> list, string prefix = "Device")
        {
            // Indices use at least two digits, so the tenth item is Device09 and the 101st is
            // Device100. Keys stay unique because indices do, and a null list throws.
            return list.Select((item, index) => new KeyValuePair<string, string>($"{prefix}{index:00}", item))
                       .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        // Convert Dictionary back to List<string> based on the sequential keys
        private List<string> IndexedDictToList(Dictionary<string, string> dict, string prefix = "Device")
        {
            // Reads Device00, Device01 and so on until the first missing key, so a gap ends the
            // list: keys Device00 and Device02 give only one item. The key format must match
            // ListToIndexedDict.
            var list = new List<string>();
            int index = 0;
            while (true)
            {
                var key = $"{prefix}{index:00}";
                if (!dict.ContainsKey(key)) break;
                list.Add(dict[key]);
                index++;
            }
            return list;
        }
    }

    /// <summary>
    /// Keeps one in-memory T tied to a file, using the loader and saver it is given; T needs a
    /// parameterless constructor for writing the default file.
    /// </summary>
    public class AutoSave<T> where T : class, new()
    {
        private readonly string _filePath;
        private readonly Func<string, T> _loader;
        private readonly Action<string, T> _saver;
        private T _instance;

        /// <summary>
        /// Reload replaces this instance, so a reference taken earlier keeps the old object
        /// afterwards.
        /// </summary>
        public T Value => _instance;

        public AutoSave(string filePath, Func<string, T> loader, Action<string, T> saver)
        {
            _filePath = filePath;
            _loader = loader;
            _saver = saver;

            // A missing file is first written with default values so that the loader below reads
            // an existing file.
            if (!File.Exists(filePath))
            {
                _saver(filePath, new T());
            }
            _instance = loader(filePath);
        }

        public void Update(Action<T> modifyAction)
        {
            // The change is applied before saving; if modifyAction throws, partial changes stay in
            // memory and nothing is written.
            modifyAction(_instance);
            _saver(_filePath, _instance);
        }

        public void Save()
        {
            _saver(_filePath, _instance);
        }

        public void Reload()
        {
            // Discards any in-memory changes not yet saved.
            _instance = _loader.Invoke(_filePath);
        }
    }
}
