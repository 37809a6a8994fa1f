/*
 * Bare code-behind for the guide overlay; GuideWindow shows and hides its named highlight
 * elements.
 */
using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public partial class HeadTrackingGuideControl : UserControl
    {
        public HeadTrackingGuideControl()
        {
            InitializeComponent();
        }
    }
}
