/*
 * Defines the objects that profile and auto-switch files are written from and read into.
 * AutoSwitchTemplate is one auto-switch entry that links an application path to a profile by name.
 * ProfileTemplate holds a device identity and two flat maps of effect settings, one for playback
 * and one for capture. ProfileDefault is the named default profile. The JsonProperty attributes
 * fix the key names in the JSON, so renaming a C# property does not change the file format.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TordaVan.Helpers;
using Newtonsoft.Json.Linq;

namespace TordaVan.Driver.Profiles
{
    /// <summary>
    /// The link to a profile is only the bindingProfileName string, so nothing here keeps it in
    /// step with the profile folders.
    /// </summary>
    public class AutoSwitchTemplate
    {
        /// <summary>
        /// JsonProperty maps each camelCase property to the PascalCase key in the file, e.g.
        /// widgetName is stored as WidgetName.
        /// </summary>
        [JsonProperty("WidgetName")]
        public string widgetName { set; get; }
        [JsonProperty("AppPath")]
        public string appPath { set; get; }
        [JsonProperty("BindingProfileName")]
        public string bindingProfileName { set; get; }
        [JsonProperty("Icon")]
        public string icon { set; get; }

        /// <summary>
        /// Every string starts empty rather than null, so a new entry serializes with all four keys
        /// holding a string.
        /// </summary>
        public AutoSwitchTemplate()
        {
            this.widgetName = string.Empty;
            this.appPath = string.Empty;
            this.bindingProfileName = string.Empty;
            this.icon = string.Empty;
        }
    }

    public class ProfileTemplate
    {
        [JsonProperty("ProfileName")]
        public string profileName { set; get; }
        [JsonProperty("DeviceName")]
        public string deviceName { set; get; }
        [JsonProperty("VendorID")]
        public string vendorID { set; get; }
        [JsonProperty("ProductID")]
        public string productID { set; get; }
        /// <summary>
        /// Values are JToken so each key can hold any JSON value type; the int literals below
        /// become JToken through its implicit conversion.
        /// </summary>
        [JsonProperty("PlaybackProperties")]
        public Dictionary<string, JToken> playbackProperties { set; get; }
        [JsonProperty("CaptureProperties")]
        public Dictionary<string, JToken> captureProperties { set; get; }

        /// <summary>
        /// ProfileDefault uses this constructor to pass a name; it sets vendorID and productID to
        /// "0000", while the parameterless constructor uses "0x0000".
        /// </summary>
        public ProfileTemplate(string name = "")
        {
            profileName = name;
            deviceName = "";
            vendorID = "0000";
            productID = "0000";
            // Collection initializers call Add, so a key listed twice would throw
            // ArgumentException every time a ProfileTemplate is built; each key must appear once
            // per map.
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

                { "XearSurroundHeadphone", 0 },
                { "XearSurroundHeadphone_Mode", 0 },
                { "XearSurroundHeadphone_Room", 1 },

                { "XearVoiceClarity", 0 },
                { "XearVoiceClarity_Level", 3 },
                { "XearVoiceClarity_NSLevel", 0 },

                { "HeadTracking", 0 },
            };
            // Some capture keys share names with playback keys, such as AINoiseReduction and
            // Equalizer10Bands, but the maps are separate dictionaries, so each can hold its own
            // value for them.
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

        /// <summary>
        /// A call with no arguments binds here rather than to the optional-parameter constructor,
        /// because C# prefers the overload that needs no default filled in; Json.NET also uses this
        /// public parameterless constructor when reading a file.
        /// </summary>
        public ProfileTemplate()
        {
            profileName = "";
            deviceName = "";
            vendorID = "0x0000";
            productID = "0x0000";
            // Same keys and values as the named constructor; paired _ANGLE keys are equal in size
            // and opposite in sign (±45, ±90, ±135), and every _DIST key starts at -4.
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

                { "XearSurroundHeadphone", 0 },
                { "XearSurroundHeadphone_Mode", 0 },
                { "XearSurroundHeadphone_Room", 1 },

                { "XearVoiceClarity", 0 },
                { "XearVoiceClarity_Level", 3 },
                { "XearVoiceClarity_NSLevel", 0 },

                { "HeadTracking", 0 },
            };
            // Matches the capture map of the named constructor entry for entry, so a key added to
            // only one of them makes the two constructors build different profiles.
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

    /// <summary>
    /// Only fixes profileName to "Default"; the device fields and both maps come from the named
    /// base constructor, so vendorID and productID are "0000".
    /// </summary>
    public class ProfileDefault : ProfileTemplate
    {
        public ProfileDefault() : base("Default") { }
    }
}
