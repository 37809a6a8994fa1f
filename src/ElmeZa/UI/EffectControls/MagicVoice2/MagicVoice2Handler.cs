using System;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using Zalrerel;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// The voice changer of a capture endpoint: AI targets (bit 0x80) go through AiMagicVoice,
    /// the classic ones through MagicVoice_Selection. The last target is kept per profile in the
    /// voice-changer ini, under the section [Settings] ProfileName names.
    /// </summary>
    public class MagicVoice2Handler
    {
        private const string propertyName_MagicVoice_Enable = "Enable_MAGICVOICE";
        private const string propertyName_MagicVoice_Selection = "MagicVoice_Selection";
        private const string propertyName_AIMagicVoice_Enable = "AI_MagicVoice_Enable";

        private Guid AudioEndpointUID;
        private IniFileHelper iniMagicVoice2;
        /// <summary>
        /// Made on first use of an AI target, since it may start the AI voice server.
        /// </summary>
        private AiMagicVoice aiMagicVoice;

        public MagicVoice2Handler(Guid audioEndpointUID)
        {
            AudioEndpointUID = audioEndpointUID;
            iniMagicVoice2 = DriverInstance.getInstance().iniMagicVoice2;
        }

        private AiMagicVoice AiVoice => aiMagicVoice ??= new AiMagicVoice(AudioEndpointUID);

        private static bool IsAiTarget(MagicVoice2Target target) => ((int)target & 0x80) != 0;

        private string ProfileSection => iniMagicVoice2.ReadString("ProfileName", "", "Settings");

        public bool IsEnabled()
        {
            XearSDK.CmErr err;
            return (XearSDK.GetProperty(AudioEndpointUID, propertyName_AIMagicVoice_Enable, out int aiEnable, out err) && aiEnable == 1) ||
                   (XearSDK.GetProperty(AudioEndpointUID, propertyName_MagicVoice_Enable, out int enable, out err) && enable == 1);
        }

        public void SetTarget(MagicVoice2Target target)
        {
            if (IsAiTarget(target))
            {
                AiVoice.SetTarget(target);
            }
            else
            {
                XearSDK.SetProperty(AudioEndpointUID, propertyName_MagicVoice_Selection, (int)target, out XearSDK.CmErr err);
            }
            iniMagicVoice2.Write("LastTarget", target.ToString(), ProfileSection);
        }

        /// <summary>
        /// Enabling switches on the changer of the last target and off the other; disabling
        /// switches off both.
        /// </summary>
        public void SetEnable(bool enable)
        {
            bool isAi = Enum.TryParse(iniMagicVoice2.ReadString("LastTarget", "", ProfileSection), out MagicVoice2Target target) && IsAiTarget(target);
            XearSDK.SetProperty(AudioEndpointUID, propertyName_MagicVoice_Enable, enable && !isAi ? 1 : 0, out XearSDK.CmErr err);
            if ((enable && isAi) || (XearSDK.GetProperty(AudioEndpointUID, propertyName_AIMagicVoice_Enable, out int aiEnable, out err) && aiEnable == 1))
            {
                AiVoice.SetEnable(enable && isAi);
            }
        }
    }
}
