/*
 * Gives each recording effect a fixed integer code from 0 to 3.
 */
namespace TordaVan.EffectControls.RecordingEffect
{
    /// <summary>
    /// Off is 3 here, unlike the voice changer's off value of 15.
    /// </summary>
    public enum RecordingEffectMode
    {
        /// <summary>
        /// ai降噪
        /// </summary>
        AINR = 0,
        /// <summary>
        /// 压限
        /// </summary>
        Compressor = 1,
        /// <summary>
        /// 耳返低延迟
        /// </summary>
        LDR = 2,
        /// <summary>
        /// 关闭
        /// </summary>
        None = 3
    }
}
