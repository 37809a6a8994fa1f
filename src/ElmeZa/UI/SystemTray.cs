/*
 * Wraps a Windows Forms NotifyIcon whose title and menu labels are looked up in the running WPF
 * application's resources. The constructor builds the icon and wires three handlers. The context
 * menu is filled on its first opening and relabelled on every later opening. Menu clicks and
 * double-clicks only raise ResumeWindowRequested or CloseWindowRequested, so subscribers decide
 * what happens to the window. Dispose hides and releases the icon and its menu, then clears the
 * field so a second call does nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using ElmeZa.UI.Properties;

namespace ElmeZa.UI
{
    public class SystemTray : IDisposable
    {
        #region field
        /// <summary>
        /// Owns the NotifyIcon as a component.
        /// </summary>
        private IContainer _components;
        private NotifyIcon _notifyIcon;
        private ToolStripMenuItem _OpenMenuItem;
        private ToolStripMenuItem _exitMenuItem;
        /// <summary>
        /// Set by ShowTray; while false the Open item is disabled.
        /// </summary>
        private bool _hasDevice = true;
        #endregion field

        #region event
        public event Action ResumeWindowRequested;
        public event Action CloseWindowRequested;
        #endregion event

        #region constructor
        public SystemTray()
        {
            this._components = new Container();
            this._notifyIcon = new NotifyIcon(this._components);
            this._notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            // The title comes from System.Windows.Application.Current, so the WPF application must
            // exist before this constructor runs.
            this._notifyIcon.Text = GetAppTitle();
            this._notifyIcon.Visible = true;

            // Try user icon first, fallback to embedded icon
            string userIconPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                global::ElmeZa.UI.Properties.Resources.IconPath);
            // A file at the resource-named path under the base directory takes priority over the
            // embedded icon.
            if (File.Exists(userIconPath))
            {
                // Reads the file now, so a file that is not a valid icon throws from the
                // constructor.
                this._notifyIcon.Icon = new Icon(userIconPath);
            }
            else
            {
                this._notifyIcon.Icon = global::ElmeZa.UI.Properties.Resources.Icon;
            }

            // The menu starts empty and is built in this handler, not here.
            this._notifyIcon.ContextMenuStrip.Opening += new CancelEventHandler(this.ContextMenuStrip_Opening);
            this._notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);
            this._notifyIcon.MouseUp += new MouseEventHandler(notifyIcon_MouseUp);
        }

        /// <summary>
        /// Runs the same Dispose. Because the field is nulled on the first pass, an explicit
        /// Dispose followed by finalization releases the icon only once.
        /// </summary>
        ~SystemTray()
        {
            Dispose();
        }
        #endregion constructor

        #region method

        public void Dispose()
        {
            if (_notifyIcon != null)
            {
                //Remove the app icon from the tray area
                this._notifyIcon.Visible = false;
                _notifyIcon.ContextMenuStrip.Dispose();
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }

        /// <summary>
        /// Shows the icon. Without a device the Open item is disabled from the next opening of the
        /// menu, so the tray cannot bring back the window that MainWindow hid.
        /// </summary>
        public void ShowTray(bool hasDevice)
        {
            _hasDevice = hasDevice;
            this._notifyIcon.Visible = true;
        }

        private string GetAppTitle()
        {
            string title = System.Windows.Application.Current.TryFindResource("Label_TrayName") as string;
            // The as cast makes a resource that is missing or not a string both fall back to the
            // literal.
            return title ?? "ElmeZa";
        }

        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Clearing Cancel lets the menu open every time.
            e.Cancel = false;

            // Items are never removed, so the count is zero only on the first opening.
            if (this._notifyIcon.ContextMenuStrip.Items.Count == 0)
            {
                string openLabel = System.Windows.Application.Current.TryFindResource("Label_TrayOpen") as string ?? "Open";
                string closeLabel = System.Windows.Application.Current.TryFindResource("Label_TrayClose") as string ?? "Close";

                // The tooltip joins the label and the title. For example, a label "Open" and a
                // title "Tray" give "Open Tray".
                _OpenMenuItem = this.ToolStripMenuItemWithHandler(openLabel, openLabel + " " + GetAppTitle(), new EventHandler(this.openItem_Click));
                this._notifyIcon.ContextMenuStrip.Items.Add(_OpenMenuItem);

                this._notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

                _exitMenuItem = this.ToolStripMenuItemWithHandler(closeLabel, closeLabel + " " + GetAppTitle(), new EventHandler(this.exitItem_Click));
                this._notifyIcon.ContextMenuStrip.Items.Add(_exitMenuItem);
            }
            else
            {
                // The labels are read again on every opening, so resource changes made since the
                // last opening show up in the menu.
                string openLabel = System.Windows.Application.Current.TryFindResource("Label_TrayOpen") as string ?? "Open";
                string closeLabel = System.Windows.Application.Current.TryFindResource("Label_TrayClose") as string ?? "Close";
                _OpenMenuItem.Text = openLabel;
                _OpenMenuItem.ToolTipText = openLabel + " " + GetAppTitle();
                _exitMenuItem.Text = closeLabel;
                _exitMenuItem.ToolTipText = closeLabel + " " + GetAppTitle();
            }

            // Both items are set on every opening, whichever branch ran; Open only with a device.
            _OpenMenuItem.Enabled = _hasDevice;
            _exitMenuItem.Enabled = true;
        }

        /// <summary>
        /// Show Window
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ResumeWindow();
        }

        /// <summary>
        /// mouse click event for system tray
        /// </summary>
        /// <remarks>On right click, the context menu is shown through the NotifyIcon's
        /// non-public ShowContextMenu method.</remarks>
        private void notifyIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Looks up the instance method ShowContextMenu by name, because NotifyIcon does
                // not expose it publicly.
                MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                // Null is passed as the argument array because the method takes no parameters.
                mi.Invoke(this._notifyIcon, null);
            }
        }

        /// <summary>
        /// generate the tooltip sub-menu
        /// </summary>
        private ToolStripMenuItem ToolStripMenuItemWithHandler(string displayText, string tooltipText, EventHandler eventHandler)
        {
            var item = new ToolStripMenuItem(displayText);
            if (eventHandler != null) { item.Click += eventHandler; }
            item.ToolTipText = tooltipText;
            return item;
        }

        private void openItem_Click(object sender, EventArgs e)
        {
            ResumeWindow();
        }

        private void exitItem_Click(object sender, EventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing, and the tray stays as
            // it is.
            CloseWindowRequested?.Invoke();
        }

        private void ResumeWindow()
        {
            ResumeWindowRequested?.Invoke();
        }

        #endregion method
    }
}
