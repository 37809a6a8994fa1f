/*
 * Types for AI voice changer data: the list of target voices, each with display and target names,
 * a file and a gender, and the recording modes.
 */
using System.Collections.Generic;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    /// <summary>
    /// TargetVoices.json of the AI voice changer's pretrain_target folder.
    /// </summary>
    public class Root
    {
        public List<TargetVoice> TargetVoices { get; set; }
    }

    public class TargetVoice
    {
        public string friendlyName { get; set; }
        public string targetName { get; set; }
        public string fileName { get; set; }
        public string gender { get; set; }
    }

    /// <summary>
    /// The values are set explicitly, so each integer always maps to the same mode.
    /// </summary>
    public enum AI_RECORDING_MODE
    {
        AI_RECORDING_MODE_NONE = 0,
        AI_RECORDING_MODE_NOICECUT = 1,
        AI_RECORDING_MODE_AECBASIC = 2,
    }
}
