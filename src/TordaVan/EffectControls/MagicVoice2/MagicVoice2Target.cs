/*
 * Gives each voice changer target a fixed integer code.
 */
namespace TordaVan.EffectControls.MagicVoice2
{
    public enum MagicVoice2Target
    {
        Monster = 0,
        Cartoon = 1,
        Man = 2,
        Woman = 3,
        // AI 模式：128–131
        ManAi = 128,
        WomanAi = 129,
        BoyAi = 130,
        GirlAi = 131,
        /// <summary>
        /// Off is 15, outside both the 0–3 and 128–131 ranges.
        /// </summary>
        None = 0xF
    }
}
