/*
 * Recording effect modes numbered 0 to 3, with None last.
 */
namespace ElmeZa.UI.EffectControls.RecordingEffect
{
    public enum RecordingEffectMode
    {
        AINR = 0,
        Compressor = 1,
        LDR = 2,
        None = 3,
    }
}
