using System;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// The 10-band EQ of a capture endpoint: the same page and properties as EQControl.
    /// </summary>
    public class MicEQControl : EQControl
    {
        public MicEQControl(Guid audEndptUID) : base(audEndptUID)
        {
        }
    }
}
