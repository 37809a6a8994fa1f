/*
 * Contract for a voice effect: availability, enable state, target selection and last-error
 * reporting.
 */
using System;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    interface IMagicVoice
    {
        int GetLastErrorCode();
        String GetLastErrorString();

        bool IsAvailable();

        int SetEnable(bool enable);
        bool IsEnabled();

        int SetTarget(MagicVoice2Target index);

        MagicVoice2Target GetTarget();
    }
}
