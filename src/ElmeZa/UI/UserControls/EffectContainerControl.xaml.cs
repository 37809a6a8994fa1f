/*
 * A frame that hosts a single effect control. It sizes itself from that control, and
 * RefreshEffectPanel tells hosted controls to reload their values. The refresh is queued on the
 * control's dispatcher, so callers on any thread return at once. A null property name refreshes
 * every child that implements IUsrCtrlProperty. A given name refreshes only the first such child
 * whose propertyNames contains it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.EffectControls;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// EffectContainerControl.xaml 的交互逻辑
    /// </summary>
    public partial class EffectContainerControl : UserControl
    {
        public EffectContainerControl(UserControl effectControl)
        {
            InitializeComponent();

            // +30是為了要有一點與其他element的間隔
            Width = effectControl.Width + 30;
            Height = effectControl.Height + 30;
            Grid_Content.Children.Add(effectControl);
        }

        public void RefreshEffectPanel(string propName=null)
        {
            // BeginInvoke queues the work on the UI thread and returns immediately, so the refresh
            // happens later, not during the call.
            Dispatcher.BeginInvoke(new Action(() => {
                if (propName==null)
                {
                    foreach (UIElement childUIElement in Grid_Content.Children)
                    {
                        IUsrCtrlProperty effectControl = childUIElement as IUsrCtrlProperty;
                        if (effectControl != null)
                        {
                            effectControl.RefreshAllControls();
                        }
                    }
                }
                else
                {
                    foreach (UIElement childUIElement in Grid_Content.Children)
                    {
                        IUsrCtrlProperty effectControl = childUIElement as IUsrCtrlProperty;
                        // Stops at the first matching child, so a name listed by two children
                        // refreshes only the earlier one in Children order.
                        if (effectControl != null && effectControl.propertyNames.Contains(propName))
                        {
                            System.Console.WriteLine("Found UserControl, Refresh it.");
                            effectControl.RefreshAllControls();
                            break;
                        }
                    }
                }
                
            }));
        }
    }
}
