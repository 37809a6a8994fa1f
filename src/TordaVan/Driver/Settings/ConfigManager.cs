/*
 * Keeps the app's JSON settings under two roots: a config folder (configPath) with Settings.json,
 * HeadTracking.json, Path.json and the language display names, and a temp folder (tempPath) with
 * its own Settings.json, device order and visibility, EQ presets, auto-switch entries and
 * per-profile subfolders. ConfigManager only builds paths and passes all reading and writing to
 * JsonConfigHelper. The temp Settings.json is held in AutoSave, which keeps one live instance and
 * rewrites the file whenever Update runs. Head-tracking settings are read once and cached, while
 * the other Load methods read the disk on every call.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;

namespace TordaVan.Driver.Settings
{
    public class ConfigManager
    {
        /// <summary>
        /// Shared by every load and save below; it is created first in the constructor because
        /// every load there needs it.
        /// </summary>
        JsonConfigHelper configHelper;
        public AutoSave<JsonTempConfig> jsonTempConfigAutoSave;
        /// <summary>
        /// Null until jsonHeadTrackingConfig is first read, then the cached result of that single
        /// load.
        /// </summary>
        JsonHeadTrackingConfig _jsonHeadTrackingConfig;

        const string pathFileName = "Path.json";
        /// <summary>
        /// Both names are Settings.json, but this one is resolved under the config root and
        /// tempConfigFileName under the temp root, so the two files never collide.
        /// </summary>
        const string appConfigFileName = "Settings.json";
        const string headTrackingConfigFileName = "HeadTracking.json";
        const string tempConfigFileName = "Settings.json";
        const string endpointListOrderFileName = "EndpointListOrder.json";
        const string endpointListShowFileName = "EndpointListShow.json";
        const string eqProfileFileName = "EQProfile.json";
        const string ledFileName = "LED.json";
        const string langDisplayName = "LanguageDisplayName.json";

        /// <summary>
        /// Both roots are set once by the constructor; every path built below starts from one of
        /// them.
        /// </summary>
        string appConfigPath = string.Empty;
        string appTempPath = string.Empty;

        public JsonAppConfig jsonAppConfig { get; set; }
        public JsonTempConfig jsonTempConfig 
        { 
            // Returns the live instance inside AutoSave, so changing its fields directly alters
            // memory only; nothing is written until Update or Save runs.
            get { return jsonTempConfigAutoSave.Value; } 
            set 
            {
                // Copies the three fields into the instance AutoSave already holds instead of
                // replacing it, so earlier references see the new values, and Update writes the
                // file at once; assigning null throws when the lambda reads value.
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
                // Only the first read touches the disk; later changes to HeadTracking.json are not
                // seen while this object lives.
                if(_jsonHeadTrackingConfig == null) 
                {
                    _jsonHeadTrackingConfig = configHelper.Load<JsonHeadTrackingConfig>(GetAppConfigPath(headTrackingConfigFileName)); 
                }
                return _jsonHeadTrackingConfig;
            } 
        }

        /// <summary>
        /// Filled by the constructor from LoadLangDisplay; GetLangDisplay hands out this same
        /// dictionary, not a copy, so callers share it.
        /// </summary>
        Dictionary<string, string> dictLangDisplay = new Dictionary<string, string>();  
        public Dictionary<string, string> GetLangDisplay()
        {
            return dictLangDisplay;
        }

        /// <summary>
        /// Order matters: configHelper must exist before any load, and the AutoSave constructor
        /// writes a default temp Settings.json when none exists before reading it.
        /// </summary>
        public ConfigManager(string configPath, string tempPath) 
        {
            appConfigPath = configPath;
            appTempPath = tempPath;

            configHelper = new JsonConfigHelper();
            jsonAppConfig =  configHelper.Load<JsonAppConfig>(GetAppConfigPath(appConfigFileName));
            jsonTempConfigAutoSave = new AutoSave<JsonTempConfig>(GetTempConfigPath(tempConfigFileName), configHelper.Load<JsonTempConfig>, configHelper.Save<JsonTempConfig>);
            dictLangDisplay = LoadLangDisplay();

            // Path.json records tempPath only the first time; once the file exists it is left
            // unchanged, even if a later run passes a different tempPath.
            if (!File.Exists(GetAppConfigPath(pathFileName)))
            {
                JsonTempPathConfig jsonPath = new JsonTempPathConfig();
                jsonPath.Path = tempPath;
                configHelper.Save(GetAppConfigPath(pathFileName), jsonPath);
            }
        }

        string GetAppConfigPath(string fileName) 
        { 
            return Path.Combine(appConfigPath, fileName); 
        }

        string GetTempConfigPath(string fileName) 
        { 
            return Path.Combine(appTempPath, fileName); 
        }

        /// <summary>
        /// Resolves to configPath\Resources\Language\LanguageDisplayName.json, under the config
        /// root rather than the temp root.
        /// </summary>
        string GetLangDisplayNamePath() 
        { 
            return Path.Combine(appConfigPath, "Resources", "Language", langDisplayName); 
        }

        /// <summary>
        /// Stores the list as a JSON object keyed by position, e.g. ["A","B"] becomes
        /// {"Device00":"A","Device01":"B"}; LoadEndpointListOrder reverses this.
        /// </summary>
        public void SaveEndpointListOrder(List<string> deviceList)
        {
            Dictionary<string, string> dict = ListToIndexedDict(deviceList);
            configHelper.Save<Dictionary<string, string>>(GetTempConfigPath(endpointListOrderFileName), dict);
        }

        /// <summary>
        /// Rebuilds the order by walking Device00, Device01 and onward until a key is missing, so
        /// any entry after a gap is dropped.
        /// </summary>
        public List<string> LoadEndpointListOrder()
        {
            Dictionary<string, string> dict = configHelper.Load<Dictionary<string, string>>(GetTempConfigPath(endpointListOrderFileName));
            return IndexedDictToList(dict);
        }

        public void SaveEndpointListShow(Dictionary<string, int> deviceList)
        {
            configHelper.Save<Dictionary<string, int>>(GetTempConfigPath(endpointListShowFileName), deviceList);
        }

        public Dictionary<string, int> LoadEndpointListShow()
        {
            return configHelper.Load<Dictionary<string, int>>(GetTempConfigPath(endpointListShowFileName));
        }

        public void SaveEQProfile(Dictionary<string, string> eqProfile)
        {
            configHelper.Save<Dictionary<string, string>>(GetTempConfigPath(eqProfileFileName), eqProfile);
        }

        public Dictionary<string, string> LoadEQProfile()
        {
            return configHelper.Load<Dictionary<string, string>>(GetTempConfigPath(eqProfileFileName));
        }

        Dictionary<string, string> LoadLangDisplay()
        {
            return configHelper.Load<Dictionary<string, string>>(GetLangDisplayNamePath());
        }

        #region Profiles
        /// <summary>
        /// Private overload that gives a file path directly inside the Profiles folder; the public
        /// overload below returns the folder itself.
        /// </summary>
        string GetProfileConfigPath(string fileName)
        {
            return Path.Combine(appTempPath, "Profiles", fileName);
        }

        public string GetProfileConfigPath()
        {
            return Path.Combine(appTempPath, "Profiles");
        }

        /// <summary>
        /// Points at the single file AutoSwitches.json in the temp root, which the list overload of
        /// SaveAutoSwitch and LoadAutoSwitch write and read as one JSON array.
        /// </summary>
        public string GetAutoSwitchConfigPath()
        {
            return Path.Combine(appTempPath, "AutoSwitches.json");
        }

        public string GetAutoSwitchIconPath()
        {
            return Path.Combine(appTempPath, "AutoSwitchIcon");
        }

        /// <summary>
        /// 創建預設 Profile
        /// </summary>
        /// <param name="profileName">資料夾名稱</param>
        /// <param name="fileName">檔案名稱</param>
        /// <param name="templateObj">範本物件</param>
        public void CreateDefaultProfile(string profileName, string fileName, Object templateObj)
        {
            // Each profile gets its own subfolder under Profiles, named by profileName, and it is
            // created only when missing.
            string profileFolderPath = Path.Combine(GetProfileConfigPath(), profileName);
            if (!Directory.Exists(profileFolderPath))
            {
                Directory.CreateDirectory(profileFolderPath);
            }

            string profileFilePath = Path.Combine(profileFolderPath, fileName);
            // The template is written only when the file is absent, so a profile the user has
            // already changed is never reset by this call.
            if (!File.Exists(profileFilePath))
            {
                LogHelper.Debug($"Default profile {profileName} doesn't exist, Created");
                configHelper.Save<Object>(profileFilePath, templateObj);
            }
            else
            {
                LogHelper.Debug($"Default profile {profileName} already exist.");
            }
        }

        /// <summary>
        /// 保存 Profile
        /// </summary>
        /// <param name="profileName">資料夾名稱</param>
        /// <param name="fileName">檔案名稱</param>
        /// <param name="templateObj">範本物件</param>
        public void SaveProfile(string profileName, string fileName, Object templateObj)
        {
            string profileFolderPath = Path.Combine(GetProfileConfigPath(), profileName);
            if (!Directory.Exists(profileFolderPath))
            {
                Directory.CreateDirectory(profileFolderPath);
            }

            // Unlike CreateDefaultProfile, this always overwrites the file.
            string profileFilePath = Path.Combine(profileFolderPath, fileName);
            configHelper.Save<Object>(profileFilePath, templateObj);
        }

        /// <summary>
        /// 讀取 Profile
        /// </summary>
        /// <param name="profileName">資料夾名稱</param>
        /// <param name="fileName">檔案名稱</param>
        public ProfileTemplate LoadProfile(string profileName, string fileName)
        {
            // Reads the same Profiles\profileName\fileName path that SaveProfile writes, without
            // creating any folder.
            string profileFilePath = Path.Combine(GetProfileConfigPath(), profileName, fileName);
            return configHelper.Load<ProfileTemplate>(profileFilePath);
        }

        /// <summary>
        /// 刪除 Profile
        /// </summary>
        public bool DeleteProfile(string profileName)
        {
            // True only when the folder existed and the recursive delete succeeded; a missing
            // folder, an IOException or an UnauthorizedAccessException gives false with a warning,
            // and any other exception propagates.
            bool result = false;
            string profileFolderPath = Path.Combine(GetProfileConfigPath(), profileName);
            if (Directory.Exists(profileFolderPath))
            {
                try
                {
                    // 刪除指定的資料夾
                    Directory.Delete(profileFolderPath, true);
                    result = true;
                }
                catch (IOException ex)
                {
                    LogHelper.Warning($"刪除失敗：{ex.Message}");
                }
                catch (UnauthorizedAccessException ex)
                {
                    LogHelper.Warning($"沒有權限刪除：{ex.Message}");
                }
            }
            else
            {
                LogHelper.Warning($"The profile you want to delete does not exist.");
            }
            return result;
        }

        /// <summary>
        /// 儲存自動設定資訊
        /// </summary>
        public void SaveAutoSwitch(string widgetName, AutoSwitchTemplate autoSwitchTemplate)
        {
            // Each widget gets a subfolder named widgetName under the AutoSwitches folder, beside
            // the list's AutoSwitches.json, with its entry saved there as widgetName.json.
            string profileFolderPath = Path.Combine(appTempPath, "AutoSwitches", widgetName);
            if (!Directory.Exists(profileFolderPath))
            {
                Directory.CreateDirectory(profileFolderPath);
            }

            string profileFilePath = Path.Combine(profileFolderPath, $"{widgetName}.json");
            configHelper.Save<AutoSwitchTemplate>(profileFilePath, autoSwitchTemplate);
        }

        /// <summary>
        /// 儲存自動設定資訊
        /// </summary>
        public void SaveAutoSwitch(List<AutoSwitchTemplate> autoSwitchTemplates)
        {
            // Replaces the whole stored list in one write, so entries left out of
            // autoSwitchTemplates are gone from the file.
            configHelper.Save<List<AutoSwitchTemplate>>(GetAutoSwitchConfigPath(), autoSwitchTemplates);
        }

        /// <summary>
        /// 取得自動設定資訊
        /// </summary>
        public List<AutoSwitchTemplate> LoadAutoSwitch()
        {
            return configHelper.Load<List<AutoSwitchTemplate>>(GetAutoSwitchConfigPath());
        }

        Dictionary<string, string> ListToIndexedDict(List<string> list, string prefix = "Device")
        {
            // The 00 format pads to at least two digits, so index 7 gives Device07 and index 123
            // gives Device123; keys are positions, so duplicate items are kept.
            return list.Select((item, index) => new KeyValuePair<string, string>($"{prefix}{index:00}", item))
                       .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        List<string> IndexedDictToList(Dictionary<string, string> dict, string prefix = "Device")
        {
            List<string> list = new List<string>();
            int index = 0;

            while (true)
            {
                // Keys are probed in order from index 0; e.g. {Device00:A, Device02:C} yields only
                // [A], because Device01 is missing.
                string key = $"{prefix}{index:00}";

                if (dict.ContainsKey(key))
                {
                    list.Add(dict[key]);
                    index++;
                }
                else
                {
                    break;
                }
            }

            return list;
        }
        #endregion
    }

    /// <summary>
    /// Ties one instance of T to one file and does all disk access through the loader and saver
    /// delegates; the new() constraint lets it create a default instance when the file is absent.
    /// </summary>
    public class AutoSave<T> where T : class, new()
    {
        private readonly string _filePath;
        private readonly Func<string, T> _loader;
        private readonly Action<string, T> _saver;
        private T _instance;

        public T Value => _instance;

        public AutoSave(string filePath, Func<string, T> loader, Action<string, T> saver)
        {
            _filePath = filePath;
            _loader = loader;
            _saver = saver;

            // 若檔案不存在，創建一個新的實例並存檔
            if (!File.Exists(filePath))
            {
                // A default T is written first, so the loader below always reads an existing file.
                _saver(filePath, new T());
            }

            _instance = loader(filePath);
        }

        /// <summary>
        /// The change is applied to the live instance before saving, so if the saver throws, memory
        /// is already changed but the file is not.
        /// </summary>
        public void Update(Action<T> modifyAction)
        {
            modifyAction(_instance);
            _saver(_filePath, _instance); // 自動存檔
        }

        public void Save() => _saver(_filePath, _instance); // 手動保存
        /// <summary>
        /// Swaps in a new object from disk; references taken earlier through Value still point at
        /// the old one.
        /// </summary>
        public void Reload() => _instance = _loader(_filePath); // 重新加載
    }

    //-------------------------------------------
    // JSON Config data structure
    //-------------------------------------------
    public class JsonTempPathConfig
    {
        public string Path { get; set; } = "";
        public JsonTempPathConfig() { }
    }

    public class JsonAppConfig
    {
        public int DisableMainGuide { get; set; } = 0;
        public JsonAppConfig() { }
    }

    public class JsonHeadTrackingConfig
    {
        /// <summary>
        /// These initializers are the values a new instance carries before anything is loaded into
        /// it.
        /// </summary>
        public int HotKey { get; set; } = 0;
        public double DetectionTime { get; set; } = 10.0;
        public double FadingTime { get; set; } = 1.0;
        public double YawShiftThreshold { get; set; } = 3.0;
        public double YawPathThreshold { get; set; } = 20.0;
        public int AutoReset { get; set; } = 1;
        public string TestSound { get; set; } = "Wav_Guitar.wav";
        public int BatteryThreshold { get; set; } = 50;

        public string FWVid { get; set; } = "0x0D8C";
        public string FWPid { get; set; } = "0x0337";
        public JsonHeadTrackingConfig() { }
    }

    public class JsonTempConfig
    {
        public int DisableMainGuide { get; set; } = 0;
        public string Language { get; set; } = "System";
        /// <summary>
        /// The default a fresh temp Settings.json starts with; the jsonTempConfig setter changes
        /// it.
        /// </summary>
        public string CurrentProfileName { get; set; } = "0_Default";
        public JsonTempConfig() { }
    }

    /// <summary>
    /// A name plus ten integer bands, Band_00 to Band_09, all zero by default.
    /// </summary>
    public class JsonEQConfig
    {
        public string Name { get; set; } = string.Empty;
        public int Band_00 { get; set; } = 0;
        public int Band_01 { get; set; } = 0;
        public int Band_02 { get; set; } = 0;
        public int Band_03 { get; set; } = 0;
        public int Band_04 { get; set; } = 0;
        public int Band_05 { get; set; } = 0;
        public int Band_06 { get; set; } = 0;
        public int Band_07 { get; set; } = 0;
        public int Band_08 { get; set; } = 0;
        public int Band_09 { get; set; } = 0;
    }

    public class JsonLEDConfig
    {
        /// <summary>
        /// Colour is held as three separate int channels; Speed starts at 50 and every other field
        /// at 0.
        /// </summary>
        public int Enable { get; set; } = 0;
        public int ColorR { get; set; } = 0;
        public int ColorG { get; set; } = 0;
        public int ColorB { get; set; } = 0;
        public int Mode { get; set; } = 0;
        public int Speed { get; set; } = 50;
    }
}
