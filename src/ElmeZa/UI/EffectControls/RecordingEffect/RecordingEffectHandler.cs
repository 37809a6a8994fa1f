using System;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using Zalrerel;

namespace ElmeZa.UI.EffectControls.RecordingEffect
{
    /// <summary>
    /// The recording effect of a capture endpoint: one of AI noise reduction, compressor or LDR at
    /// a time, the compressor and LDR with the noise gate; None switches all of them off.
    /// </summary>
    public class RecordingEffectHandler
    {
        private const string propertyName_AINR_Enable = "AI_NR_Enable";
        private const string propertyName_Compressor_Enable = "Enable_COMPRESSOR_GFX";
        private const string propertyName_NoiseGate_Enable = "Enable_NOISEGATE_GFX";
        private const string propertyName_LDR_Enable = "Enable_LDR_GFX";

        private Guid AudioEndpointUID;
        private IniFileHelper iniRecordingEffect;

        public RecordingEffectHandler(Guid audioEndpointUID)
        {
            AudioEndpointUID = audioEndpointUID;
            iniRecordingEffect = DriverInstance.getInstance().iniRecordingEffect;
        }

        /// <summary>
        /// On while any of the four properties is on.
        /// </summary>
        public bool IsEnabled()
        {
            foreach (string name in new[] { propertyName_AINR_Enable, propertyName_Compressor_Enable, propertyName_NoiseGate_Enable, propertyName_LDR_Enable })
            {
                if (XearSDK.GetProperty(AudioEndpointUID, name, out int value, out XearSDK.CmErr err) && value == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The last mode switched on, kept as [Settings] LastMode; Compressor when none was kept.
        /// </summary>
        public RecordingEffectMode GetLastMode()
        {
            string lastMode = iniRecordingEffect.ReadString("LastMode", "", "Settings");
            return Enum.TryParse(lastMode, out RecordingEffectMode mode) && mode != RecordingEffectMode.None ? mode : RecordingEffectMode.Compressor;
        }

        public void SetMode(RecordingEffectMode mode)
        {
            XearSDK.CmErr err;
            XearSDK.SetProperty(AudioEndpointUID, propertyName_AINR_Enable, mode == RecordingEffectMode.AINR ? 1 : 0, out err);
            XearSDK.SetProperty(AudioEndpointUID, propertyName_Compressor_Enable, mode == RecordingEffectMode.Compressor ? 1 : 0, out err);
            XearSDK.SetProperty(AudioEndpointUID, propertyName_LDR_Enable, mode == RecordingEffectMode.LDR ? 1 : 0, out err);
            XearSDK.SetProperty(AudioEndpointUID, propertyName_NoiseGate_Enable, mode == RecordingEffectMode.Compressor || mode == RecordingEffectMode.LDR ? 1 : 0, out err);

            if (mode != RecordingEffectMode.None)
            {
                iniRecordingEffect.Write("LastMode", mode.ToString(), "Settings");
            }
        }
    }
}
