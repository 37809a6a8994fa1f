/*
 * Builds the preset named "Gaming" by filling two inherited key-to-JToken dictionaries in the
 * constructor: one holds playback settings and one holds capture settings. Newtonsoft's implicit
 * conversion turns each int literal into a JToken. The interpolated-string keys have no
 * placeholders, so each key is plain constant text. Keys must match their spelling elsewhere
 * exactly, including EqBnad1 to EqBnad10.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace TordaVan.Driver.Profiles
{
    public class ProfileGaming : ProfileTemplate
    {
        /// <summary>
        /// Passes the name "Gaming" to the base constructor. Both dictionary fields are then
        /// assigned new dictionaries, so whatever the base constructor put in them is replaced.
        /// </summary>
        public ProfileGaming() : base("Gaming")
        {
            // Feature keys such as Equalizer10Bands or XearDynamicBass hold 0 or 1 and sit next to
            // companion _Level, _Mode, _Room or _Freq entries. The _ANGLE entries come in mirrored
            // pairs (LF -45 and RF 45, LS -90 and RS 90, LB -135 and RB 135), with C at 0 and LFE
            // at 15, and every _DIST entry is -4. The collection initializer calls Add, so a
            // repeated key throws ArgumentException when the profile is constructed.
            playbackProperties = new Dictionary<string, JToken>()
            {
                { $"AINoiseReduction", 1},
                { $"AINoiseReduction_Level", 0},
                { $"EnvironmentEffects", 1},
                { $"EnvironmentEffects_Mode", 0},
                { $"EnvironmentEffects_Room", 0},
                { $"Equalizer10Bands", 1},
                { $"EqBnad1", 0},
                { $"EqBnad2", 0},
                { $"EqBnad3", 0},
                { $"EqBnad4", 0},
                { $"EqBnad5", 0},
                { $"EqBnad6", 0},
                { $"EqBnad7", 0},
                { $"EqBnad8", 0},
                { $"EqBnad9", 0},
                { $"EqBnad10", 0},
                { $"SpeakerShifter", 1},
                { $"LF_ANGLE", -45},
                { $"RF_ANGLE", 45},
                { $"LS_ANGLE", -90},
                { $"RS_ANGLE", 90},
                { $"LB_ANGLE", -135},
                { $"RB_ANGLE", 135},
                { $"C_ANGLE", 0},
                { $"LFE_ANGLE", 15},
                { $"LF_DIST", -4},
                { $"RF_DIST", -4},
                { $"LS_DIST", -4},
                { $"RS_DIST", -4},
                { $"LB_DIST", -4},
                { $"RB_DIST", -4},
                { $"C_DIST", -4},
                { $"LFE_DIST", -4},
                { $"SurroundMax", 1},
                { $"XearAudioBrilliant", 1},
                { $"XearAudioBrilliant_Level", 3},
                { $"XearDynamicBass", 1},
                { $"XearDynamicBass_Level", 5},
                { $"XearDynamicBass_Freq", 200},
                { $"XearSingFX_KeyShifting", 1},
                { $"XearSingFX_KeyShifting_Level", 0},
                { $"XearSingFX_VocalFading", 1},
                { $"XearSingFX_VocalFading_Level", 50},
                { $"XearSmartVolume", 1},
                { $"XearSmartVolume_Level", 70},
                { $"XearSmartVolume_Mode", 0},
                { $"XearSurroundHeadphone", 1},
                { $"XearSurroundHeadphone_Mode", 0},
                { $"XearSurroundHeadphone_Room", 1},
                { $"XearVoiceClarity", 1 },
                { $"XearVoiceClarity_Level", 3 },
                { $"XearVoiceClarity_NSLevel", 0 },
                { $"HeadTracking", 1 }
            };

            // Several playback key names are reused here in a separate dictionary, so one name can
            // hold different values per direction: AINoiseReduction is 1 for playback but 0 for
            // capture. NoiseReduction, HDNoiseReduction, Compressor, NoiseGate, LDR and
            // AIMagicVoice are 0, while Equalizer10Bands and both XearSingFX feature keys are 1.
            captureProperties = new Dictionary<string, JToken>()
            {
                { $"NoiseReduction", 0},
                { $"NoiseReduction_Level", 15 },
                { $"HDNoiseReduction", 0},
                { $"AINoiseReduction", 0},
                { $"AINoiseReduction_Level", 0},
                { $"Equalizer10Bands", 1},
                { $"EqBnad1", 0},
                { $"EqBnad2", 0},
                { $"EqBnad3", 0},
                { $"EqBnad4", 0},
                { $"EqBnad5", 0},
                { $"EqBnad6", 0},
                { $"EqBnad7", 0},
                { $"EqBnad8", 0},
                { $"EqBnad9", 0},
                { $"EqBnad10", 0},
                { $"Compressor", 0},
                { $"NoiseGate", 0},
                { $"LDR", 0},
                { $"XearSingFX_Echo", 1},
                { $"XearSingFX_Echo_Level", 0},
                { $"XearSingFX_MagicVoice", 1},
                { $"XearSingFX_MagicVoice_Mode", 0},
                { $"AIMagicVoice", 0}
            };
        }
    }
}
