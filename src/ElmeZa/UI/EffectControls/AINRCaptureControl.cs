using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// AI noise reduction of a capture endpoint: the render endpoint's page over AI_NR_Enable and
    /// AI_NR_Level.
    /// </summary>
    public class AINRCaptureControl : UserControl, IUsrCtrlProperty
    {
        private readonly AINRPlaybackControl page;

        public AINRCaptureControl(Guid audioEndpointUID)
        {
            page = new AINRPlaybackControl(audioEndpointUID, "AI_NR_Enable", "AI_NR_Level");
            Content = page;
        }

        public List<string> propertyNames { get => page.propertyNames; set => page.propertyNames = value; }

        public void RefreshAllControls() => page.RefreshAllControls();

        public void InitPropertyNames() => page.InitPropertyNames();
    }
}
