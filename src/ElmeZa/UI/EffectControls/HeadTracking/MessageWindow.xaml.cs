using System.Windows.Controls;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public partial class MessageWindow : UserControl
    {
        /// <summary>
        /// The warning that no head-tracking data arrives; HeadTrackingControl shows and hides it.
        /// </summary>
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
