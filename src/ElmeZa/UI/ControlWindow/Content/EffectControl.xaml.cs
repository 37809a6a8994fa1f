/*
 * Builds the scrolling list of effect controls for one audio endpoint and refreshes them on
 * request. On load it asks the driver singleton for the device's ordered supported effects, maps
 * each effect category to its control type and stacks those controls top to bottom. Playback
 * endpoints get one mapping and all other endpoints get another. When the device is licensed for
 * head tracking, it also opens a title cover over the hosting window's title bar. Refresh calls
 * are queued on the dispatcher and refresh either every control or only the first control that
 * lists a given property name.
 */
using static Zalrerel.XearSDK;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.EffectControls;

namespace ElmeZa.UI.ControlWindow.Content
{
    /// <summary>
    /// EffectControl.xaml 的互動邏輯
    /// </summary>
    public partial class EffectControl : UserControl
    {
        /// <summary>
        /// Kept for the control's lifetime; each rebuild rereads its dataFlow, licenseCategoryList
        /// and audEndptUID.
        /// </summary>
        private JackDeviceInfo _devInfo;
        /// <summary>
        /// Setting Name to EffectControl makes the hosting SubWindow look up the
        /// Label_WindowTitle_EffectControl title, the same key the title cover uses.
        /// </summary>
        public EffectControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            this.Name = "EffectControl";
            _devInfo = devInfo;
        }

        /// <summary>
        /// This control must be hosted in a SubWindow: otherwise the as cast gives null and the
        /// first use of parent throws. The cover sits 2 pixels inside the parent's top and left
        /// edges and is 4 pixels narrower. Its XAML height of 40 becomes 38, so it lies over the
        /// parent's 40-pixel title row. The panel is rebuilt before the cover is shown.
        /// </summary>
        private void EffectControl_Loaded(object sender, RoutedEventArgs e)
        {
            RebuildEffectPanel();
            if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_HeadTracking))
            {
                SubWindow parent = Window.GetWindow(this) as SubWindow;
                SubWindowTitleCover newWIndow = new SubWindowTitleCover(parent);
                newWIndow.Top    = parent.Top + 2;
                newWIndow.Height = newWIndow.Height - 2;
                newWIndow.Left   = parent.Left + 2;
                newWIndow.Width  = parent.Width - 4;
                newWIndow.Show();
            }
        }

        /// <summary>
        /// SubWindow.UpdateUI(string) calls this entry point; a null prop refreshes every control.
        /// </summary>
        public void UpdateUI(string prop)
        {
            RefreshEffectPanel(prop);
        }


        /// <summary>
        /// Clears and recreates every control, discarding their current UI state. The driver fills
        /// orderedList through ref, and controls are added in its order, so the list order becomes
        /// the on-screen order from top to bottom.
        /// </summary>
        public void RebuildEffectPanel()
        {
            EffectStackPanel.Children.Clear();
            List<CmLicenseCategory> orderedList = new List<CmLicenseCategory>();
            DriverInstance.getInstance().GetOrderedSupportedEffectList(_devInfo, ref orderedList);

            // Only CDF_Render takes this branch; capture and CDF_Unknown endpoints use the else
            // branch. A category with no matching case adds nothing, and a category listed twice
            // adds two controls.
            if (_devInfo.dataFlow == CmDataFlow.CDF_Render)
            {
                for (Int32 i = 0; i < orderedList.Count; i++)
                {
                    if (orderedList[i] == CmLicenseCategory.CLC_Equalizer10Bands)
                    {
                        EQControl newEqControl = new EQControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newEqControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_SpeakerShifter)
                    {
                        VirtualSpeakerShifterControl newShifterControl = new VirtualSpeakerShifterControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newShifterControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearSurroundHeadphone)
                    {
                        XearSurroundHeadphoneControl newSurroundHeadphoneControl = new XearSurroundHeadphoneControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newSurroundHeadphoneControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_EnvironmentEffects)
                    {
                        EnvironmentEffectsControl newEnvEffectsControl = new EnvironmentEffectsControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newEnvEffectsControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearSingFX_KeyShifting)
                    {
                        XearSingFxKeyShiftingControl newSingFxKeyShiftingControl = new XearSingFxKeyShiftingControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newSingFxKeyShiftingControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearSingFX_VocalFading)
                    {
                        XearSingFxVocalFadingControl newSingFxVocalFadingControl = new XearSingFxVocalFadingControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newSingFxVocalFadingControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearAudioBrilliant)
                    {
                        XearAudioBrilliantControl newControl = new XearAudioBrilliantControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearDynamicBass)
                    {
                        XearDynamicBassControl newControl = new XearDynamicBassControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearSmartVolume)
                    {
                        XearSmartVolumeControl newControl = new XearSmartVolumeControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearVoiceClarity)
                    {
                        XearVoiceClarityControl newControl = new XearVoiceClarityControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_SurroundMax)
                    {
                        XearSurroundMaxControl newControl = new XearSurroundMaxControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_AINoiseReduction)
                    {
                        AINRPlaybackControl newControl = new AINRPlaybackControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_HeadTracking)
                    {
                        EffectControls.HeadTracking.HeadTrackingControl newHeadTrackControl = new EffectControls.HeadTracking.HeadTrackingControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newHeadTrackControl);
                    }
                }
            }
            else
            {
                // This combined control needs all four categories. It checks licenseCategoryList
                // rather than orderedList, so it can appear even when the ordered list leaves
                // these categories out. It is added first and sits at the top.
                if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_NoiseGate) &&
                    _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_Compressor) &&
                    _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_LDR)        &&
                    _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction)
                    )
                {
                    EffectControls.RecordingEffect.RecordingEffectControl newEffectsControl = new EffectControls.RecordingEffect.RecordingEffectControl(_devInfo.audEndptUID);
                    AddEffectToPanel(newEffectsControl);
                }

                // Added before the loop, so the AIMagicVoice control sits above every control the
                // loop adds, whatever its position in orderedList.
                if (orderedList.Contains(CmLicenseCategory.CLC_AIMagicVoice))
                {
                    EffectControls.MagicVoice2.MagicVoice2Control newEffectsControl = new EffectControls.MagicVoice2.MagicVoice2Control(_devInfo.audEndptUID);
                    AddEffectToPanel(newEffectsControl);
                }

                // The loop still adds AINRCaptureControl for CLC_AINoiseReduction, so a device
                // that also got the combined control shows both. Categories without a case here,
                // including NoiseGate, Compressor, LDR and AIMagicVoice, add nothing.
                for (Int32 i = 0; i < orderedList.Count; i++)
                {
                    if (orderedList[i] == CmLicenseCategory.CLC_Equalizer10Bands)
                    {
                        MicEQControl newEqControl = new MicEQControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newEqControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearSingFX_Echo)
                    {
                        XearSingFxEchoControl newControl = new XearSingFxEchoControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_NoiseReduction)
                    {
                        NoiseReductionControl newControl = new NoiseReductionControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_XearSingFX_MagicVoice)
                    {
                        XearMagicVoiceControl newControl = new XearMagicVoiceControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                    else if (orderedList[i] == CmLicenseCategory.CLC_AINoiseReduction)
                    {
                        AINRCaptureControl newControl = new AINRCaptureControl(_devInfo.audEndptUID);
                        AddEffectToPanel(newControl);
                    }
                }
            }
        }

        /// <summary>
        /// Gives every control a 10-pixel top gap, centers it horizontally and appends it, so
        /// insertion order is display order.
        /// </summary>
        private void AddEffectToPanel(FrameworkElement effect)
        {
            effect.Margin = new Thickness(0, 10, 0, 0);
            effect.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            effect.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            EffectStackPanel.Children.Add(effect);
        }

        /// <summary>
        /// Queues its work with BeginInvoke, so it may be called from any thread and returns before
        /// the refresh happens; the closure captures propName. With null, every IUsrCtrlProperty
        /// child refreshes. Otherwise the loop stops at the first child whose propertyNames
        /// contains the name: a later control listing the same name is not refreshed, and a name
        /// that no control lists refreshes nothing.
        /// </summary>
        public void RefreshEffectPanel(String propName = null)
        {
            System.Console.WriteLine($"RefreshEffectPanel()");
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (propName == null)
                {
                    System.Console.WriteLine("RefreshEffectPanel()");
                    foreach (Object childObj in EffectStackPanel.Children)
                    { 
                        IUsrCtrlProperty _IUsrCtrlProperty = childObj as IUsrCtrlProperty;

                        if (_IUsrCtrlProperty != null)
                        {
                            _IUsrCtrlProperty.RefreshAllControls();
                        }
                    }
                }
                else
                {
                    System.Console.WriteLine("RefreshEffectPanel(): {0}", propName);
                    foreach (Object childObj in EffectStackPanel.Children)
                    { 
                        IUsrCtrlProperty _IUsrCtrlProperty = childObj as IUsrCtrlProperty;

                        if (_IUsrCtrlProperty != null)
                        {
                            if (_IUsrCtrlProperty.propertyNames.Contains(propName))
                            {
                                System.Console.WriteLine("Found UserControl, Refresh it.");
                                _IUsrCtrlProperty.RefreshAllControls();
                                break;
                            }
                        }
                    }
                }
            }));
        }
    }
}
