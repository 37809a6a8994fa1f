/*
 * Shows in one label which audio sessions use an endpoint. Under a lock, UpdateUI reads the
 * session instance IDs from the SDK and then asks for the process descriptions of exactly those
 * IDs. It joins the non-idle, non-empty descriptions with commas and posts the text to the label,
 * or posts "Idle, ..." when none remain. Load calls UpdateUI, and the lock lets other threads call
 * it too. A size handler scrolls the label when it is wider than its canvas.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using static Zalrerel.XearSDK;
using System.Collections.ObjectModel;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelSession.xaml
    /// </summary>
    public partial class PanelSession : UserControl
    {
        private Guid _endpointUID;

        public PanelSession( Guid endpointUID )
        {
            InitializeComponent();

            _endpointUID = endpointUID;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hidden keeps the border's layout space when it is not shown.
        /// </summary>
        public void ShowGamingBorder(bool show)
        {
            Border_IsCMDevice.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Serializes UpdateUI, so concurrent callers cannot interleave Clear and Add on the two
        /// shared collections.
        /// </summary>
        private object _sessionLocker = new object();

        public const string PropertyName_SessionInstanceID = "SessionInstanceID";
        public const string PropertyName_SessionProcessDescription = "SessionProcessDescription";

        /// <summary>
        /// Both collections are rebuilt on each UpdateUI and are touched only inside the lock.
        /// </summary>
        private readonly ObservableCollection<string> _SessionInstanceIDs = new ObservableCollection<string>();
        private readonly ObservableCollection<string> _SessionDescs = new ObservableCollection<string>();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        public void UpdateUI()
        {
            lock (_sessionLocker)
            {
                Console.WriteLine("RefreshSessionControl()");
                bool SessionInfoAvailable = false;
                _SessionInstanceIDs.Clear();
                if (GetProperty(_endpointUID, PropertyName_SessionInstanceID, out string[] InstanceIDs, out CmErr err))
                {
                    foreach (string id in InstanceIDs)
                    {
                        _SessionInstanceIDs.Add(id);
                    }

                    _SessionDescs.Clear();
                    // The IDs are copied into an array passed as indices, so descriptions are
                    // requested for exactly the sessions just listed.
                    string[] indices = new string[_SessionInstanceIDs.Count];
                    for (int i = 0; i < _SessionInstanceIDs.Count; i++)
                    {
                        indices[i] = _SessionInstanceIDs[i];
                    }
                    if (GetProperty(_endpointUID, PropertyName_SessionProcessDescription, out string[] Descs, out err, indices))
                    {
                        foreach (string desc in Descs)
                        {
                            _SessionDescs.Add(desc);
                        }
                        SessionInfoAvailable = true;
                    }
                }

                StringBuilder SessionName = new StringBuilder();
                if (SessionInfoAvailable)
                {
                    for ( int i = 0; i < _SessionDescs.Count; i++ )
                    {
                        // Descriptions that contain "Idle" or are empty are skipped, so {"Player",
                        // "", "Idle", "Chat"} becomes "Player, Chat".
                        if (_SessionDescs[i].IndexOf("Idle") == -1 && _SessionDescs[i] != "")
                        {
                            if ( SessionName.Length > 0 )
                            {
                                SessionName.Append($", {_SessionDescs[i]}");
                            }
                            else
                            {
                                SessionName.Append($"{_SessionDescs[i]}");
                            }
                        }
                    }
                    // The builder is captured by the lambda, and "Idle, ..." is added on the UI
                    // thread only when no description was kept.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                     {
                         if (SessionName.Length == 0)
                         {
                             SessionName.Append("Idle, ...");
                         }
                         Label_JackSession.Content = SessionName.ToString();
                     }));
                }
                else
                {
                    // When either SDK query fails, the label shows "Idle, ..." and its marquee is
                    // switched off.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (SessionName.Length == 0)
                        {
                            SessionName.Append("Idle, ...");
                        }
                        Label_JackSession.Content = SessionName.ToString();
                        UIEffect.MarqueeAnimation(false, Label_JackSession);
                    }));
                }
            }
        }
        
        private void Label_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            Label label = (Label)sender;
            Canvas MarqueeControl = label.Parent as Canvas;
            if ( MarqueeControl != null )
            {
                UIEffect.MarqueeAnimation(label.ActualWidth > MarqueeControl.Width, label);
            }
        }
    }
}
