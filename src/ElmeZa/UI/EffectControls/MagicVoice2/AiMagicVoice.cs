/*
 * Wraps one audio endpoint's AI voice-changing and AI noise and echo reduction controls, reading
 * and writing endpoint properties through the SDK and keeping side values in a registry sub key.
 * The constructor loads the target voice list from a JSON file in the work folder named by that
 * key, checks that each model file exists, and starts the server process if it is not running.
 * Failures are kept in lastErrorCode and lastErrorString rather than thrown, and later getters
 * overwrite them. Pitch values are stored as integers in tenths on both the SDK and the registry
 * side, so 2.5 is stored as 25.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

using Zalrerel;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    using ElmeZa.UI.Helpers;
    using ElmeZa.UI.EffectControls.RecordingEffect;
    using Newtonsoft.Json;

    class AiMagicVoice : IMagicVoice
    {
        /// <summary>
        /// Set only when the JSON file exists; its TargetVoices order defines the voice indices
        /// that GetTargetVoiceTargetName and GetDefaultPitchValue accept.
        /// </summary>
        Root targetVoicesConfig;
        /// <summary>
        /// Every registry read and write in this class goes through this sub key, together with the
        /// work folder value read by the constructor.
        /// </summary>
        private const string RVC_REG_SUB_KEY = @"Software\C-Media\RVC\";
        
        /// <summary>
        /// Zero means no error. Most getters write this only on failure, so an earlier error stays
        /// until something resets it to 0.
        /// </summary>
        private int lastErrorCode = 0;

        public int GetLastErrorCode()
        {
            return lastErrorCode;
        }

        public string GetLastErrorString()
        {
            return lastErrorString;
        }

        private void DebugMessageWriteLine(string message)
        {

        }
        /// <summary>
        /// Identifies the endpoint for every SDK property call made here.
        /// </summary>
        private Guid AudioEndpointUID = Guid.Empty;

        // List for MainControl
        List<string> targetVoiceFriendlyNames = new List<string>();

        /// <summary>
        /// Read through GetLastErrorString and paired with lastErrorCode.
        /// </summary>
        private string lastErrorString = "";

        // Constructor
        public AiMagicVoice(Guid audioEndpointUID)
        {
            // Audio Endpoint UID
            AudioEndpointUID = audioEndpointUID;


            // Load TargetVoices from JSON file.

            string rvcWorkFolder = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, "RvcWorkFolder");
            // The work folder path is joined by plain string concatenation, so the registry value
            // should not end with a backslash.
            string jsonFilePath = rvcWorkFolder + @"\pretrain_target\TargetVoices.json";
            if (File.Exists(jsonFilePath))
            {
                string str = File.ReadAllText(jsonFilePath);
                // The friendly names are added in the same order as TargetVoices, so a list index
                // equals a voice index.
                this.targetVoicesConfig = JsonConvert.DeserializeObject<Root>(str);

                // friendly name list
                foreach (TargetVoice voice in targetVoicesConfig.TargetVoices)
                {
                    targetVoiceFriendlyNames.Add(voice.friendlyName);
                }
            }
            else
            {
                // The checks run in order and return at the first failure, so -991 skips the count
                // check, the model file check and the server start.
                lastErrorCode = -991;
                lastErrorString = "Error: Unable to find TargetVoices.json file in pretrain_target folder!";
                return;
            }


            // If fewer than four targets in json
            if (this.targetVoicesConfig.TargetVoices.Count < 4)
            {
                // Fewer than four entries gives -995, but extra entries are accepted.
                lastErrorCode = -995;
                lastErrorString = "TargetVoices.json does Not have 4 targets.";
                DebugMessageWriteLine("Error: " + lastErrorString);
                return;
            }


            // Target model existed ?
            foreach (TargetVoice voice in this.targetVoicesConfig.TargetVoices)
            {
                // Each voice's fileName must exist in the same pretrain_target folder as the JSON
                // file. The first missing file sets -992 and the server is not started.
                string targetModelPath = rvcWorkFolder + @"\pretrain_target\" + voice.fileName;
                if (!File.Exists(targetModelPath))
                {
                    lastErrorCode = -992;
                    lastErrorString = "Unable to find the target voice file: " + voice.fileName;
                    return;
                }
            }


            // CmRVCServerCpp process started ?
            Process[] processList = Process.GetProcessesByName("CmRVCServerCpp");
            // The server is started only when no process with this name exists, so constructing
            // several instances does not start duplicates.
            if (processList.Length == 0)
            {
                DebugMessageWriteLine("CmRVCServerCpp is NOT running. Starting CmRVCServerCpp.exe...");
                try
                {
                    // The process list is read again right after the start call; if the new
                    // process is not yet listed, -993 is recorded.
                    Process.Start(rvcWorkFolder + @"\CmRVCServerCpp.exe");

                    // check process again
                    processList = Process.GetProcessesByName("CmRVCServerCpp");
                    if (processList.Length == 0)
                    {
                        lastErrorCode = -993;
                        lastErrorString = "Unable to find CmRVCServerCpp running.";
                    }
                }
                catch
                {
                    // Any exception from Process.Start, such as a missing executable, becomes
                    // -994.
                    lastErrorCode = -994;
                    lastErrorString = "Unable to run CmRVCServerCpp.";
                }
            }
        }

        // Get a list of all target voice names.
        public List<string> GetTargetVoiceFriendlyNames()
        {            
            // Returns the field itself, so a caller that changes the list changes it here as well.
            return targetVoiceFriendlyNames;
        }

        // Get target voice name by index 
        public string GetTargetVoiceTargetName(int index)
        {
            // The index is not range-checked, so a value outside TargetVoices throws.
            return this.targetVoicesConfig.TargetVoices[index].targetName;
        }

        // Set target voice by target index (0, 1, 2, 3, 128(Other))
        public int SetTarget(MagicVoice2Target target)
        {
            // Clears bit 128 to range index 0, 1, 2, 3
            int intTarget = ((int)target) & 0x7F;            

            // Record current target index into registry.
            ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "TargetVoiceIndex", intTarget);

            // set target value through SDK
            Zalrerel.XearSDK.CmErr err;
            // Writes the masked index both to the registry and to the SDK, but only the SDK error
            // is returned. For example, 0x82 becomes 2.
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_TargetIndex", intTarget, out err);
            return (int)err;
        }

        // Get target voice index and target info
        public MagicVoice2Target GetTarget()
        {
            MagicVoice2Target result;

            int returnedValue;

            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "AI_MagicVoice_TargetIndex", out returnedValue, out err);
            if ((int)err == 0)
            {
                // Sets bit 0x80 again so the value matches the enum form passed to SetTarget. For
                // example, a stored 2 comes back as 0x82.
                result = (MagicVoice2Target)(0x80 | returnedValue);
            }
            else
            {
                lastErrorCode = (int)err;
                lastErrorString = "Unable to get AI_MagicVoice_TargetIndex property.";

                // On an SDK error this falls back to Monster and records the error code.
                result = MagicVoice2Target.Monster;
            }

            return result;
        }

        /// <summary>
        /// Returns a pitch shift for one target voice. It prefers the registry's estimated pitch
        /// table and otherwise uses a fixed shift chosen from the speaker and target genders.
        /// </summary>
        public double GetDefaultPitchValue(int targetVoiceIndex, int speakerGender)
        {
            int PitchResult = GetPitchEstimationResult();
            string pitchEstimationList = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, "PitchEstAll");
            // Estimation results are used only when PitchEstResult is 0 and PitchEstAll is not
            // empty.
            if ((PitchResult == 0) && (pitchEstimationList != ""))
            {
                // Key: target name, Value: estimated pitch value
                Dictionary<string, int> pitchTable = new Dictionary<string, int>();

                // split
                string[] list = pitchEstimationList.Split(',');

                // PitchEstAll holds alternating name and value items, so an odd item count is
                // rejected with -1, and the method then returns 0.0.
                if((list.Length % 2) == 0)
                {
                    // Fill pitch table by key & value pairs
                    for (int i=0; i< list.Length; i+=2)
                    {
                        // A non-numeric value throws from Convert.ToInt32, and a repeated name
                        // throws from Dictionary.Add.
                        pitchTable.Add(list[i], Convert.ToInt32(list[i+1]));
                    }

                    // The lookup key is the voice's targetName, so a target missing from
                    // PitchEstAll throws KeyNotFoundException.
                    int value = pitchTable[targetVoicesConfig.TargetVoices[targetVoiceIndex].targetName];

                    lastErrorCode = 0;
                    lastErrorString = "Return default pitch according pitch estimation.";

                    // Values are in tenths. For example, "TargetA,35,TargetB,-20" gives 3.5 for
                    // TargetA.
                    return value / 10.0;
                }
                else
                {
                    lastErrorCode = -1;
                    lastErrorString = "PitchEstAll registry data string is Not valid!";
                }                
            }
            else
            {
                lastErrorCode = 0;
                lastErrorString = "Pitch estimation is Not available, just use default pitch according speaker gender and target gender.";

                // The gender string is compared exactly against "Male" and "Female", so any other
                // spelling falls through to 0.0.
                string target_gender = targetVoicesConfig.TargetVoices[targetVoiceIndex].gender;

                // The speaker and target pairs map as follows: 1 with Male gives 0, 1 with Female
                // gives +8, 0 with Male gives -8, and 0 with Female gives 0.
                if ((speakerGender == 1) && (target_gender == "Male"))
                {
                    return 0.0;
                }
                else if ((speakerGender == 1) && (target_gender == "Female"))
                {
                    return 8.0;
                }
                else if ((speakerGender == 0) && (target_gender == "Male"))
                {
                    return -8.0;
                }
                else if ((speakerGender == 0) && (target_gender == "Female"))
                {
                    return 0.0;
                }
            }

            // Reached by an invalid PitchEstAll string or by a gender pair that matches no case.
            return 0.0;
        }

        // Get pitch value // value (= property / 10.0 )
        public double GetPitch()
        {
            int returnedValue;

            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "AI_MagicVoice_Pitch", out returnedValue, out err);
            if ((int)err == 0)
            {
                // The property is in tenths, so 25 returns 2.5. On an error the result is 0.0,
                // which cannot be told apart from a real zero pitch without checking
                // lastErrorCode.
                return returnedValue / 10.0f;
            }
            else
            {
                lastErrorCode = (int)err;
                lastErrorString = "Unable to get AI_MagicVoice_Pitch property.";
            }

            return 0.0f;
        }

        // Set AI Magic Voice Enable property
        public int SetEnable(bool enable)
        {
            // Convert to int
            int intEnable = enable ? 1 : 0;

            // set enable value through SDK
            Zalrerel.XearSDK.CmErr err;
            // The returned error comes from the last SetProperty call made here, so an error from
            // this first write can be hidden by a later noise reduction write.
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_Enable", intEnable, out err);

            // Enabling the voice changer always turns AI noise reduction on as well.
            if (enable == true)
            {                
                intEnable = 1;
                Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", intEnable, out err);
            }
            else
            {
                bool shutdownNr = false;

                // Support AI NR and AEC modes ?
                RecordingEffectHandler reh = new RecordingEffectHandler(AudioEndpointUID);
                // When disabling, noise reduction stays on only if the recording effect is enabled
                // and its last mode is 0. Otherwise it is turned off.
                if (reh.IsEnabled() == false)
                {
                    shutdownNr = true;
                }
                else if ((int)reh.GetLastMode() != 0)
                {
                    shutdownNr = true;
                }

                // Off AI NR property
                if (shutdownNr == true)
                {
                    intEnable = 0;
                    Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", intEnable, out err);
                }
            }
            return (int)err;
        }

        // Get AI Magic Voice Enable value
        public bool IsEnabled()
        {
            bool enable = false;

            int returnedValue;

            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "AI_MagicVoice_Enable", out returnedValue, out err);
            if ((int)err == 0)
            {
                // Only the value 1 counts as enabled.
                enable = (returnedValue == 1);

                return enable;
            }
            else
            {
                lastErrorCode = (int)err;
                lastErrorString = "Unable to get AI Magic Voice Enable property.";
            }

            return enable;
        }

        /// <summary>
        /// Reads only the registry flag and does not query the SDK.
        /// </summary>
        public bool GetAutoPitchEnable()
        {
            if (ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Enable") == 1)
                return true;
            else
                return false;
        }

        // Set pitch value // value (= property / 10.0)
        public int SetPitchValue(double pitchValue)
        {
            // The cast truncates toward zero, so 2.57 becomes 25 and -2.57 becomes -25.
            int intpitchValue = (int)(pitchValue * 10);

            // set pitch value through SDK
            Zalrerel.XearSDK.CmErr err;
            // The SDK error is ignored here. The method returns the registry write result instead.
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_Pitch", intpitchValue, out err);

            // save value into registry
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "Pitch", intpitchValue);
        }

        // Get GPU Information.
        private int GetGPUInfo(ref string gpuName, ref string videoMemory, ref string systemMemory, ref string hardwareCheck)
        {
            // Reads GPUInfoCount entries named GPUInfo0, GPUInfo1 and so on. Each entry is a comma
            // list of name, video memory, system memory, a numeric flag and a hardware check
            // value.
            int gpuInfoCount = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "GPUInfoCount");

            gpuName = "";
            videoMemory = "";
            systemMemory = "";
            hardwareCheck = "";
            

            // The first entry whose flag, the fourth item, is not zero wins, and the loop stops
            // there.
            for (int i=0; i<gpuInfoCount; i++)
            {
                string GPUInfoRegName = "GPUInfo" + i.ToString();
                string gpuInfo = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, GPUInfoRegName);

                string[] list = gpuInfo.Split(',');
                if (list.Length >= 5)
                {
                    try
                    {
                        // A non-numeric flag throws and makes the method return -1 immediately.
                        if (Convert.ToInt32(list[3]) != 0)
                        {
                            gpuName = list[0];
                            videoMemory = list[1];
                            systemMemory = list[2];
                            hardwareCheck = list[4];

                            // memory format: keep one decimal digit (xxx.x)
                            int index1 = videoMemory.IndexOf(".");
                            int index2 = systemMemory.IndexOf(".");

                            if((index1 != -1) && (index2 != -1))
                            {                                
                                // Cuts each memory string to one decimal digit without rounding,
                                // but only when both strings contain a dot. For example, "8191.97"
                                // becomes "8191.9".
                                if ((videoMemory.Length >= (index1 + 2)) && (systemMemory.Length >= (index2 + 2)))
                                {
                                    videoMemory = videoMemory.Substring(0, index1 + 2);
                                    systemMemory = systemMemory.Substring(0, index2 + 2);                                    
                                }                                
                            }

                            break;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }

            if((gpuName == "") || (videoMemory == "") || (systemMemory == "") || (hardwareCheck == ""))
            {
                // Returns -2 when no entry was selected or a selected field was empty.
                return -2;
            }

            return 0;
        }

        // Magic Voice ready ???
        public bool IsAvailable()
        {
            // get error code via IsEnabled()
            IsEnabled();
            // IsEnabled writes lastErrorCode only on failure, so an error left by the constructor
            // or an earlier call also makes this return false.
            if(lastErrorCode != 0)
            {
                // false: not ready
                return false; 
            }

            // Magic Dummy Check result
            if(ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "dummy_check_result") == 1)
            {
                // true: ready
                return true;
            }

            // false: not ready
            return false;
        }

        // Get current pitch value of MagicVoice
        public float GetAutoPitchValue(ref bool autoPitchFinish)
        {
            int msgType = 4;  // // AI_MOD_DEBUG_GET_AUTO_PITCH = 4,
            Zalrerel.XearSDK.CmErr err;
            // Debug mode 4 is written before the registry is read. Its SDK error is ignored.
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", msgType, out err);

            autoPitchFinish = (ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Finish") != 0);

            // AutoF0Value is in tenths, and autoPitchFinish is true for any nonzero AutoF0Finish.
            return ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Value") / 10.0f;
        }

        // Check Pitch Extimation Result.
        public bool IsPitchEstimationDone()
        {
            // PitchEstResult 0 means done. ClearPitchEstimationResult writes 1, so this returns
            // false until the value is set back to 0.
            if (ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult") == 0)
            {
                return true;
            }

            return false;
        }

        // Start Pitch Estimation for Magic Voice Target Pitch
        public int StartPitchEstimation()
        {
            // Enabling the voice changer first also turns on AI noise reduction before debug mode
            // 2 is requested, and the SetEnable result is discarded.
            SetEnable(true);

            int msgType = 2;  // AI_MOD_DEBUG_PITCH_EST = 2,
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", msgType, out err);
            return (int)err;
        }

        // Stop Pitch Estimation for Magic Voice Target Pitch
        public int StopPitchEstimation()
        {
            int msgType = 3;  // AI_MOD_DEBUG_PITCH_EST_RESET = 3,
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", msgType, out err);
            return (int)err;
        }

        /// <summary>
        /// Writes debug mode 0, which ends the estimation or auto pitch modes set by the other
        /// debug-mode writes.
        /// </summary>
        public int SetDebugModePropertyDefaultSetting()
        {
            // Restore to default: AI_MOD_DEBUG_NORMAL = 0,
            int msgType = 0;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", msgType, out err);
            return (int)err;
        }

        /// <summary>
        /// GetDefaultPitchValue treats 0 here as a usable estimation result.
        /// </summary>
        public int GetPitchEstimationResult()
        {
            return ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult");
        }

        public float GetPitchEstimationValue()
        {
            return ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstValue") / 10.0f;
        }

        public int ClearPitchEstimationResult()
        {
            // Writing 1 marks the result as not done for IsPitchEstimationDone and makes
            // GetDefaultPitchValue fall back to its gender rules.
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult", 1);
        }


        ////
        //
        //  APIs specific for AI_NR process in Control Panel
        //

        // Set Noise Cancel mode
        public int SetAiNrRecordingMode(int mode)
        {
            int enable = 0;
            int err = 0;

            Zalrerel.XearSDK.CmErr errCode;
            // Each mode writes both properties, so at most one of noise reduction and echo
            // cancellation is left on. Any mode other than 0, 1 or 2 writes nothing.
            if (mode == 0) // AI_RECORDING_MODE_NONE
            {
                enable = 0;
                Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", enable, out errCode);
                enable = 0;
                Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_AEC_Enable", enable, out errCode);

                return err;
            }
            else if (mode == 1) // AI_RECORDING_MODE_NOICECUT
            {
                enable = 1;
                Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", enable, out errCode);
                enable = 0;
                Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_AEC_Enable", enable, out errCode);

                return err;
            }
            else if (mode == 2) // AI_RECORDING_MODE_AECBASIC
            {
                enable = 0;
                Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", enable, out errCode);
                enable = 1;
                Zalrerel.XearSDK.SetProperty(AudioEndpointUID, "AI_AEC_Enable", enable, out errCode);
            }

            // The SDK error codes are not checked, so the result stays 0 for every mode.
            return err;
        }

        // Get Noise Cancel mode.
        public int GetAiNrRecordingMode()
        {
            int NrMode = (int)AI_RECORDING_MODE.AI_RECORDING_MODE_NONE;
            int AecMode = (int)AI_RECORDING_MODE.AI_RECORDING_MODE_NONE;

            Int32 prop; // XearSDK Property 
            Zalrerel.XearSDK.CmErr errCode;
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "AI_NR_Enable", out prop, out errCode);
            NrMode = prop;
            // Either property read failing returns 0, the same value as the NONE mode, and the
            // error is recorded.
            if ((int)errCode != 0)
            {
                lastErrorCode = (int)errCode;
                lastErrorString = "Unable to find AI_NR_Enable property.";
                return 0;
            }

            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "AI_AEC_Enable", out prop, out errCode);
            AecMode = prop;
            if ((int)errCode != 0)
            {
                lastErrorCode = (int)errCode;
                lastErrorString = "Unable to find AI_AEC_Enable property.";
                return 0;
            }

            // Noise reduction is tested before echo cancellation, so if both are 1 the result is
            // NOICECUT.
            if ((NrMode == 0) && (AecMode == 0)) // AI_RECORDING_MODE_NONE
            {
                return (int)AI_RECORDING_MODE.AI_RECORDING_MODE_NONE;
            }
            else if (NrMode == 1) // AI_RECORDING_MODE_NOICECUT
            {
                return (int)AI_RECORDING_MODE.AI_RECORDING_MODE_NOICECUT;
            }
            else if (AecMode == 1) // AI_RECORDING_MODE_AECBASIC;
            {
                return (int)AI_RECORDING_MODE.AI_RECORDING_MODE_AECBASIC;
            }

            return (int)AI_RECORDING_MODE.AI_RECORDING_MODE_NONE;
        }



        ////
        //
        //  Gender
        //
        public int GetSpeakerGender()
        {
            // The value is stored as an integer and read by callers such as GetDefaultPitchValue's
            // speakerGender argument.
            return ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "SpeakerGender");
        }

        public int SetSpeakerGender(int gender)
        {
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "SpeakerGender", gender);
        }



        ////
        //  Check results
        //
        public int GetCheckResults(ref int cpuCheckResult, ref int gpuCheckResult, ref int dummyCheckResult)
        {
            // The three results are read straight from the registry, and the method always returns
            // 0.
            cpuCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "cpu_check_result");
            gpuCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "gpu_check_result");
            dummyCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "dummy_check_result");
            return 0;
        }

        /// <summary>
        /// Only the registry value 1 counts as done.
        /// </summary>
        public bool IsChangeTargetDone()
        {
            if (ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "IsChangeTargetDone") == 1)
                return true;
            else
                return false;
        }
    }
}
