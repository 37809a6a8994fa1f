/*
 * Interface over the voice effect: last error code and text, availability, on/off state and target
 * selection, with setters returning int codes.
 */
namespace TordaVan.EffectControls.MagicVoice2
{
    // 魔音2特效有開放的控制介面

    internal interface IMagicVoice
    {
        // 錯誤回報相關部分
        int GetLastErrorCode();
        string GetLastErrorString();

        // 可使用性測試
        bool IsAvailable();

        // 基本
        int SetEnable(bool enable);
        bool IsEnabled();

        // 特效類型
        int SetTarget(MagicVoice2Target index);
        MagicVoice2Target GetTarget();
    }
}
