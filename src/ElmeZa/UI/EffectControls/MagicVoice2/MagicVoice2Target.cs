/*
 * Voice targets: Man and Woman take 2 and 3, the AI targets 128 to 131, and None is 15.
 */
namespace ElmeZa.UI.EffectControls.MagicVoice2
{
    public enum MagicVoice2Target
    {
        Monster = 0,
        Cartoon = 1,
        Man,
        Woman,

        ManAi = 128,
        WomanAi,
        BoyAi,
        GirlAi,

        None = 15
    }
}
