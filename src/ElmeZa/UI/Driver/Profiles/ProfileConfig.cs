/*
 * Defines the JSON shapes for sound profiles and auto-switch entries, which are read and written
 * through Newtonsoft. JsonProperty maps each lowercase C# property to a capitalized JSON key, so
 * renaming a property keeps the file format, but changing a PropertyName breaks existing files. A
 * ProfileConfig names a profile and holds ProfileTemplate entries, each keyed by vendor and
 * product ID and carrying playback and capture property bags seeded with default values. Because
 * Newtonsoft reuses an existing dictionary when populating, keys missing from a file keep these
 * defaults and keys present override them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ElmeZa.UI.Driver.Profiles
{
    /// <summary>
    /// Ties an application path to a profile by the profile's name string only, so renaming a
    /// profile leaves bindingProfileName pointing at the old name.
    /// </summary>
    public class AutoSwitchTemplate
    {
        [JsonProperty(PropertyName = "WidgetName")]
        public string widgetName { get; set; }
        [JsonProperty(PropertyName = "AppPath")]
        public string appPath { get; set; }
        [JsonProperty(PropertyName = "BindingProfileName")]
        public string bindingProfileName { get; set; }
        [JsonProperty(PropertyName = "Icon")]
        public string icon { get; set; }

        /// <summary>
        /// Strings start empty, so a JSON object lacking a key yields an empty string; an explicit
        /// null in the JSON still sets null.
        /// </summary>
        public AutoSwitchTemplate()
        {
            widgetName = string.Empty;
            appPath = string.Empty;
            bindingProfileName = string.Empty;
            icon = string.Empty;
        }
    }


    public class ProfileConfig
    {
        [JsonProperty(PropertyName = "ProfileName")]
        public string profileName { get; set; }
        [JsonProperty(PropertyName = "Templates")]
        public List<ProfileTemplate> templates { get; set; }

        public ProfileConfig()
        {
            profileName = string.Empty;
            // An empty list, so a profile with no Templates key deserializes with zero templates
            // instead of null.
            templates = new List<ProfileTemplate>();
        }
    }

    public class ProfileTemplate
    {
        [JsonProperty(PropertyName = "VendorID")]
        public int vendorID { get; set; }
        [JsonProperty(PropertyName = "ProductID")]
        public int productID { get; set; }
        [JsonProperty(PropertyName = "PlaybackProperties")]
        public Dictionary<string, JToken> playbackProperties { get; set; }
        [JsonProperty(PropertyName = "CaptureProperties")]
        public Dictionary<string, JToken> captureProperties { get; set; }

        public ProfileTemplate()
        {
            vendorID = 0;
            productID = 0;
            // Each constructed template gets its own dictionary, so templates never share
            // settings. Values are stored as JToken through the implicit int conversion. Left and
            // right entries mirror in sign (LF_ANGLE -45, RF_ANGLE 45), and every _DIST entry
            // starts at -4.
            playbackProperties = new Dictionary<string, JToken>
        {
            { "AINoiseReduction", 0 },
            { "AINoiseReduction_Level", 0 },
            { "EnvironmentEffects", 0 },
            { "EnvironmentEffects_Mode", 0 },
            { "EnvironmentEffects_Room", 0 },
            { "Equalizer10Bands", 0 },
            { "EqBnad1", 0 },
            { "EqBnad2", 0 },
            { "EqBnad3", 0 },
            { "EqBnad4", 0 },
            { "EqBnad5", 0 },
            { "EqBnad6", 0 },
            { "EqBnad7", 0 },
            { "EqBnad8", 0 },
            { "EqBnad9", 0 },
            { "EqBnad10", 0 },
            { "SpeakerShifter", 0 },
            { "LF_ANGLE", -45 },
            { "RF_ANGLE", 45 },
            { "LS_ANGLE", -90 },
            { "RS_ANGLE", 90 },
            { "LB_ANGLE", -135 },
            { "RB_ANGLE", 135 },
            { "C_ANGLE", 0 },
            { "LFE_ANGLE", 15 },
            { "LF_DIST", -4 },
            { "RF_DIST", -4 },
            { "LS_DIST", -4 },
            { "RS_DIST", -4 },
            { "LB_DIST", -4 },
            { "RB_DIST", -4 },
            { "C_DIST", -4 },
            { "LFE_DIST", -4 },
            { "SurroundMax", 0 },
            { "XearAudioBrilliant", 0 },
            { "XearAudioBrilliant_Level", 3 },
            { "XearDynamicBass", 0 },
            { "XearDynamicBass_Level", 5 },
            { "XearDynamicBass_Freq", 200 },
            { "XearSingFX_KeyShifting", 0 },
            { "XearSingFX_KeyShifting_Level", 0 },
            { "XearSingFX_VocalFading", 0 },
            { "XearSingFX_VocalFading_Level", 50 },
            { "XearSmartVolume", 0 },
            { "XearSmartVolume_Level", 70 },
            { "XearSmartVolume_Mode", 0 },
            { "XearVoiceClarity", 0 },
            { "XearVoiceClarity_Level", 3 },
            { "XearVoiceClarity_NSLevel", 0 },
            { "HeadTracking", 0 },
            { "HeadTracking_Reverb", 1 },
            { "XearSurroundHeadphone", 0 },
            { "XearSurroundHeadphone_Mode", 0 },
            { "XearSurroundHeadphone_Room", 1},
        };

            // Some keys, such as AINoiseReduction and the ten equalizer bands, also appear in
            // playbackProperties, but the two dictionaries are separate, so a capture value never
            // changes the playback one.
            captureProperties = new Dictionary<string, JToken>
        {
            { "NoiseReduction", 0 },
            { "NoiseReduction_Level", 15 },
            { "HDNoiseReduction", 0 },
            { "AINoiseReduction", 0 },
            { "AINoiseReduction_Level", 0 },
            { "Equalizer10Bands", 0 },
            { "EqBnad1", 0 },
            { "EqBnad2", 0 },
            { "EqBnad3", 0 },
            { "EqBnad4", 0 },
            { "EqBnad5", 0 },
            { "EqBnad6", 0 },
            { "EqBnad7", 0 },
            { "EqBnad8", 0 },
            { "EqBnad9", 0 },
            { "EqBnad10", 0 },
            { "Compressor", 0 },
            { "NoiseGate", 0 },
            { "LDR", 0 },
            { "XearSingFX_Echo", 0 },
            { "XearSingFX_Echo_Level", 0 },
            { "XearSingFX_MagicVoice", 0 },
            { "XearSingFX_MagicVoice_Mode", 0 },
            { "AIMagicVoice", 0 },
        };
        }
    }
}
