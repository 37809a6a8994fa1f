using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// The 10-band EQ of a capture endpoint: EQControl over the endpoint's EQ properties.
    /// </summary>
    public class MicEQControl : UserControl, IUsrCtrlProperty
    {
        private readonly EQControl page;

        public MicEQControl(Guid audEndptUID)
        {
            page = new EQControl(audEndptUID);
            Content = page;
        }

        public List<string> propertyNames { get => page.propertyNames; set => page.propertyNames = value; }

        public void RefreshAllControls() => page.RefreshAllControls();

        public void InitPropertyNames() => page.InitPropertyNames();
    }
}
