/*
 * Reads and writes settings objects as JSON files and defines the plain classes they are stored
 * as. Load starts from a new T and merges the file into it, so class initializers act as defaults
 * for any key the file omits. It returns defaults when the file is missing or a JSON, IO or access
 * error occurs, and lets other exceptions through. Save replaces the whole file with indented
 * JSON. Classes without JsonProperty use their property names as JSON keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace ElmeZa.UI.Driver.Settings
{
    /// <summary>
    /// Loads and saves settings objects as indented JSON files.
    /// </summary>
    public class JsonConfigHelper
    {
        /// <summary>
        /// Gives new T() when the file is absent or unreadable. The file's values are filled into
        /// that new object, so properties the file lacks keep their initializers and dictionaries
        /// keep their default keys.
        /// </summary>
        public T Load<T>(string path) where T : new()
        {
            T obj = new T();
            try
            {
                if (File.Exists(path))
                {
                    JsonConvert.PopulateObject(File.ReadAllText(path), obj);
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // PopulateObject may have filled part of obj before failing, so a fresh object is
                // used instead of half-read values.
                obj = new T();
            }
            return obj;
        }

        /// <summary>
        /// Creates the file's folder when it is missing.
        /// </summary>
        public void Save<T>(string path, T obj)
        {
            // GetFullPath gives a bare file name a folder; GetDirectoryName of a bare name is
            // empty, which CreateDirectory would reject.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(obj, Formatting.Indented));
        }
    }

    public class JsonTempPathConfig
    {
        public string Path { get; set; } = "";
    }

    public class JsonAppConfig
    {
        /// <summary>
        /// JsonTempConfig also has DisableMainGuide; the two are stored in different files and are
        /// not kept in step here.
        /// </summary>
        public int DisableMainGuide { get; set; } = 0;
        public int HideAppWhenNoDeviceDetected { get; set; } = 1;
    }

    public class JsonHeadTrackingConfig
    {
        public int HotKey { get; set; } = 0;
        public double DetectionTime { get; set; } = 10;
        public double FadingTime { get; set; } = 1;
        public double YawShiftThreshold { get; set; } = 3;
        public double YawPathThreshold { get; set; } = 20;
        public int AutoReset { get; set; } = 1;
        public string TestSound { get; set; } = "Wav_Guitar.wav";
        // Battery threshold from 0~100
        public int BatteryThreshold { get; set; } = 50;
        // HeadTracking VID
        public string FWVid { get; set; } = "0x0D8C";
        // HeadTracking PID
        public string FWPid { get; set; } = "0x0337";
    }

    public class JsonTempConfig
    {
        public int DisableMainGuide { get; set; } = 0;
        public string Language { get; set; } = "System";

        public string CurrentProfileName { get; set; } = "Default";

    }

    public class JsonEQPreset
    {
        [JsonProperty(PropertyName = "Index")]
        public int index { get; set; }
        /// <summary>
        /// No initializer, so a file lacking EQValues leaves this null.
        /// </summary>
        [JsonProperty(PropertyName = "EQValues")]
        public List<int> eqValues { get; set; }
    }

    public class JsonEQCustom
    {
        [JsonProperty(PropertyName = "Name")]
        public string name { get; set; } = "";
        [JsonProperty(PropertyName = "EQValues")]
        public List<int> eqValues { get; set; }
    }

    public class JsonEffectStatus
    {
        [JsonProperty(PropertyName = "Enable")]
        public bool enable { get; set; } = true;
        [JsonProperty(PropertyName = "Properties")]
        public Dictionary<string, JToken> properties { get; set; }

        /// <summary>
        /// Enable is set true by both the initializer and this constructor. Properties starts
        /// empty, unlike a ProfileTemplate's seeded dictionaries.
        /// </summary>
        public JsonEffectStatus()
        {
            enable = true;
            properties = new Dictionary<string, JToken>();
        }
    }

    public class JsonLEDConfig
    {
        public int Enable { get; set; }
        public int ColorR { get; set; }
        public int ColorG { get; set; }
        public int ColorB { get; set; }
        public int Mode { get; set; }
        /// <summary>
        /// The only LED field with a nonzero default; the others start at 0.
        /// </summary>
        public int Speed { get; set; } = 50;
    }
}
