/*
 * Hosts the application's main window, where each detected audio endpoint appears as an
 * EndpointConsole laid out side by side on a canvas. The constructor starts the XearSDK and HID
 * SDK. Window_Loaded then wires native audio-event and HID-report callbacks to handler methods,
 * builds the device and console lists, and sets up the system tray. Window_Closing clears those
 * callbacks before shutting both SDKs down. Native callbacks arrive off the UI thread and are
 * moved onto the Dispatcher; bursts of device, default-device and effect events are collapsed by
 * 500 ms timers. Console order and visibility are saved and reloaded through DriverInstance.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using ElmeZa.UI.UserControls;
using System.ComponentModel;
using Zalrerel;
using ElmeZa.UI.UserControls.EndpointControl;
using System.Collections.Generic;
using System.Diagnostics;
using ElmeZa.UI.ControlWindow.Content;
using Window = System.Windows.Window;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Keyboard;
using System.Threading.Tasks;
using Newtonsoft.Json.Converters;

#region Namespace Summary
// Namespace: ElmeZa.UI
// 
// Defines the primary WPF UI components and control windows for the ElmeZa application, organizing
// user interaction, device control, and application state management. Key classes include MainWindow
// for core interface handling, SubWindow for contextual controls, SystemTray for background operations,
// and specialized controls for audio device management and control profiles.
// 
// Class: MainWindow
// 
// The MainWindow class in the ElmeZa.UI namespace serves as the primary interface for managing audio
// device configurations in the ElmeZa application. This class handles a wide range of functions
// such as device detection, volume control, audio session management, head tracking, and
// configuration profile handling. Key aspects include device state monitoring, event handling for
// device and audio changes, and a system tray integration to enhance user interaction. Features
// functionalities for auto-switching profiles, managing audio configurations, and responding to
// user-defined profile settings. The class also includes logging for debugging, and it
// interacts with a driver instance to retrieve device information and manage application functions.
#endregion
namespace ElmeZa.UI
{
    using ElmeZa.UI.Driver.Profiles;
    using System.Text;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in Window_Loaded, so it is null before then and after a failed constructor;
        /// Window_Closing uses ?. for that reason, while RefreshSystemTray expects it to exist.
        /// </summary>
        private SystemTray _systemTray;
        /// <summary>
        /// Set by LaunchArguments when "-s" is passed. It is read only at the end of Window_Loaded,
        /// so the window is hidden only after the full setup has run.
        /// </summary>
        private bool isSilent = false;
        /// <summary>
        /// Stays null unless DriverInstance.LoadHotKey returned true in Window_Loaded;
        /// Window_Closing unregisters only when it is non-null.
        /// </summary>
        RegisterHotKeyHelper registerHotKeyHelper;
        /// <summary>
        /// Handle of this window, created in the constructor before the window is shown. It serves
        /// as the hotkey target, and InitHIDDevice passes it as the HID callback's user data.
        /// </summary>
        IntPtr hWnd = IntPtr.Zero;

        /// <summary>
        /// These delegate objects are kept in fields so they stay reachable for as long as native
        /// code holds their function pointers. A delegate passed only as a temporary could be
        /// collected by the garbage collector while the SDK still calls it.
        /// </summary>
        private readonly XearSDK.CmFuncPtrCallback EventCallbackFuncPtr;
        private readonly HIDSDK.fp_NotifyEventHIDData HIDEventCallbackFuncPtr;

        /// <summary>
        /// Runs before the window is shown. If either SDK fails, it returns early, leaving the
        /// callback fields unset and the command line unread.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Uses the entry assembly's AssemblyTitleAttribute; when the attribute is absent,
            // FirstOrDefault yields null and the title stays null.
            Title = Attribute.GetCustomAttributes(Assembly.GetEntryAssembly(), typeof(AssemblyTitleAttribute)).Cast<AssemblyTitleAttribute>().FirstOrDefault()?.Title;

            // Called only for its effect; the returned instance is discarded, and later code
            // always fetches it again through getInstance.
            DriverInstance.getInstance();

            // A failed initialization calls Close and returns: Window_Closing then deinitializes
            // both SDKs and shuts the application down, and the closed window is never shown.
            if (!XearSDK.Initialize(out _))
            {
                MessageBox.Show("SDK Initial fail!", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
                return;
            }
            // The HID SDK is tried only after XearSDK has succeeded, so a HID failure closes the
            // window with XearSDK already initialized; Window_Closing then deinitializes both.
            if (!DriverInstance.getInstance().HIDSDKInit())
            {
                MessageBox.Show("HIDSDK Initial fail!", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
                return;
            }

            // WakeUpBySingleInstance wraps its window changes in Dispatcher.Invoke, so the event
            // may be raised from a thread other than the UI thread.
            App.OnSingleInstanceWakeUp += () => WakeUpBySingleInstance();

            // GetWindow(this) resolves to this window. EnsureHandle creates the native window
            // without showing it, so hWnd is valid before Window_Loaded registers the hotkey and
            // the HID callback.
            var parentWindow = GetWindow(this);
            hWnd = new WindowInteropHelper(parentWindow).EnsureHandle();

            // Binding the instance methods here, rather than at the point of registration, gives
            // one long-lived delegate per callback, reused every time the callbacks are
            // registered.
            EventCallbackFuncPtr = new XearSDK.CmFuncPtrCallback(EventCallbackDispatcher);
            HIDEventCallbackFuncPtr = new HIDSDK.fp_NotifyEventHIDData(HIDeventCallback);

            // Must run before Window_Loaded, which reads the isSilent flag this sets.
            LaunchArguments();
        }

        /// <summary>
        /// The order matters. The device list is rebuilt before the HID callback and the consoles
        /// that read it, and the console list is built before the canvas that draws it. The tray is
        /// created before RefreshSystemTray, which dereferences it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Helpers.LogHelper.Trace("Begin");

            // Called before any event settings are applied; its return value is not checked.
            DriverInstance.getInstance().ActivateGUIDLicense();

            // Enables native event delivery, passing EventCallbackDispatcher together with this
            // window's handle as user data; the dispatcher needs that handle to find the window
            // again.
            XearSDK.SetEventSettings(CreateEventSettings(true), out _);
            // Fills the per-event delegate slots that EventCallbackDispatcher invokes; until a
            // slot is filled, events of that kind are dropped by ?.Invoke.
            RegisterCallbackFunction();

            // Systemtray setup
            _systemTray = new SystemTray();
            // Restores from minimized, shows the window if it was hidden by the close button or by
            // silent start, and brings it to the front.
            _systemTray.ResumeWindowRequested += () =>
            {
                WindowState = WindowState.Normal;
                Show();
                Activate();
            };
            // Routes the tray's exit through Close, so Window_Closing runs its full teardown and
            // shuts the application down.
            _systemTray.CloseWindowRequested += () =>
            {
                Close();
            };

            if (DriverInstance.getInstance().LoadHotKey())
            {
                registerHotKeyHelper = new RegisterHotKeyHelper();
                registerHotKeyHelper.RegisterHotKey(hWnd);
            }

            // Must come first, because RebuildEndpointConsoleList reads GetDeviceList and the HID
            // report handler looks devices up in the HID device list.
            DriverInstance.getInstance().RebuildAllDeviceList();

            InitHIDDevice();

            // RefreshCanvas also calls AutoSize, so the window width is set from the number of
            // shown consoles.
            RebuildEndpointConsoleList();
            RefreshCanvas();

            InitGuideControl();

            // Brings the profile button in line with the profile currently held by DriverInstance.
            RefreshProfileButton();

            // Refresh system tray
            if (DriverInstance.getInstance().configManager.jsonAppConfig.HideAppWhenNoDeviceDetected == 0)
                _systemTray.ShowTray(true);
            else
                RefreshSystemTray();


            // Hiding happens last so that the tray, hotkey and consoles are all ready while the
            // window stays invisible.
            if (isSilent)
            {
                Hide();
            }

            Helpers.LogHelper.Trace("End");
        }

        /// <summary>
        /// Never sets e.Cancel, so every close shuts down the whole application. It also runs after
        /// a failed constructor, when the hotkey helper and tray are still null.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Console.WriteLine("MainWindow: Window_Closing()");

            if (registerHotKeyHelper != null)
            {
                registerHotKeyHelper.UnregisterHotKey(hWnd);
            }

            // Clears the native callback and its user data before Deinitialize, so the SDK has no
            // pointer back into this window while it shuts down.
            XearSDK.SetEventSettings(CreateEventSettings(false), out _);
            // Clears the HID removal/arrival callback slot, using a null callback and zero user
            // data, before the HID SDK is uninitialized.
            DriverInstance.getInstance().SetHIDEventCallbackValue(
                new HIDSDK.CmValueEventCallbackHIDRemovalArrival()
                {
                    callback = null,
                    userData = IntPtr.Zero
                });
            XearSDK.Deinitialize(out _);
            DriverInstance.getInstance().HIDSDKUninit();

            // Disposing the tray before Shutdown removes its icon while the process is still
            // running.
            _systemTray?.Dispose();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// GetCommandLineArgs also returns the executable path as its first element, which matches
        /// neither option. Options are case-insensitive, and a later valid "-log:" overrides an
        /// earlier one.
        /// </summary>
        private void LaunchArguments()
        {
            string[] args = Environment.GetCommandLineArgs();

            foreach (var arg in args)
            {
                if (arg.Equals("-s", StringComparison.OrdinalIgnoreCase))
                {
                    isSilent = true;
                }
                else if (arg.StartsWith("-log:", StringComparison.OrdinalIgnoreCase))
                {
                    // For "-LOG:xyz" this yields "xyz"; if that matches no LogLevel name, a
                    // warning is logged and the current level is kept.
                    string levelStr = arg.Substring("-log:".Length); // Extract the part after "-log:"
                    if (Enum.TryParse(levelStr, true, out Helpers.LogHelper.LogLevel parsedLevel)) // Parse the enum from string, ignoring case
                    {
                        Helpers.LogHelper.CurrentLevel = parsedLevel;
                        Helpers.LogHelper.Info("Log level set to " + parsedLevel.ToString());
                    }
                    else
                    {
                        Helpers.LogHelper.Warning("Invalid log level specified: " + levelStr);
                    }
                }
            }
        }

        /// <summary>
        /// Runs at load and after every device rebuild, so button states held for handles of
        /// removed devices are discarded before the data callback is registered again. hWnd is
        /// passed as user data because HIDeventCallback ignores reports whose user data is zero.
        /// </summary>
        private void InitHIDDevice()
        {
            // The field has no initializer. It must exist before RegisterHIDCallBack, because
            // HIDeventCallback locks on it.
            if (_lastStateDict == null)
            {
                _lastStateDict = new Dictionary<IntPtr, ButtonState>();
            }
            // HID reports read and write the states under this lock on the HID SDK's threads.
            lock (_lastStateDict)
            {
                _lastStateDict.Clear();
            }

            DriverInstance.getInstance().RegisterHIDCallBack(
                new HIDSDK.CmValueEventCallbackHIDData()
                {
                    callback = HIDEventCallbackFuncPtr,
                    userData = hWnd
                });
        }

        /// <summary>
        /// The guide is skipped when the app config sets DisableMainGuide to 1 or when
        /// DriverInstance reports it as disabled. Both checks must pass for it to be shown.
        /// </summary>
        private void InitGuideControl()
        {
            if (DriverInstance.getInstance().configManager.jsonAppConfig.DisableMainGuide == 1)
                return;
            if(!DriverInstance.getInstance().LoadIsDisableMainGuide())
            {
                MainGuideControl mainGuide = new MainGuideControl();

                // When the guide asks to be removed, AutoSize no longer finds a MainGuideControl
                // and shrinks the window to fit the visible consoles.
                mainGuide.RequestRemoval += (s, e) =>
                {
                    Panel_GuideControl.Children.Remove(s as MainGuideControl);
                    this.AutoSize(true);
                };
                Panel_GuideControl.Children.Add(mainGuide);
            }
        }

        /// <summary>
        /// Window widths chosen by AutoSize: FullSize for the guide or four or more consoles,
        /// TripleSize for three, and DualSize for two or fewer.
        /// </summary>
        private const int FullSize = 1366;
        private const int TripleSize = 1042;
        private const int DualSize = 730;
        /// <summary>
        /// Horizontal step used by AlignConsole and by drag reordering, where console i is placed
        /// at i × 320.
        /// </summary>
        public readonly int ControlGap = 320;

        /// <summary>
        /// Traces: with the guide present, width is 1366. Otherwise, three shown consoles give
        /// 1042, five give 1366, and zero or one give 730. With enable false, width is always 1366.
        /// Rect_Background is always kept equal to the window width.
        /// </summary>
        public void AutoSize(bool enable = true)
        {
            if (enable)
            {
                foreach (var child in Panel_GuideControl.Children)
                {
                    if (child is MainGuideControl)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Width = FullSize;
                            Rect_Background.Width = FullSize;
                        }));
                        return;
                    }
                }
                var countShown = 0;
                // Counts the isShow flags in epConsoleList rather than the canvas children, so
                // hidden consoles are never counted.
                foreach (var epConsole in epConsoleList)
                {
                    if (epConsole.isShow)
                    {
                        countShown++;
                    }
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (countShown > 2)
                    {
                        if (countShown == 3)
                        {
                            this.Width = TripleSize;
                            Rect_Background.Width = TripleSize;
                        }
                        else
                        {
                            this.Width = FullSize;
                            Rect_Background.Width = FullSize;
                        }
                    }
                    else
                    {
                        this.Width = DualSize;
                        Rect_Background.Width = DualSize;
                    }
                }));
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Width = FullSize;
                    Rect_Background.Width = FullSize;
                }));
            }
        }

        #region Event Interface
        /// <summary>
        /// Signatures of the managed handlers that EventCallbackDispatcher calls, one per native
        /// callback type it forwards.
        /// </summary>
        public delegate void FuncPtrDeviceState(Guid audEndptUID, Zalrerel.XearSDK.CmDeviceState state);
        public delegate void FuncPtrDefaultDevice(Guid audEndptUID);
        public delegate void FuncPtrDefaultFormat(Guid audEndptUID);
        public delegate void FuncPtrDeviceVolume(Guid audEndptUID);
        public delegate void FuncPtrEffectValue(Guid audEndptUID, string prop);
        public delegate void FuncPtrAudioSession(Guid audEndptUID);
        public delegate void FuncPtrForegroundProcessInfo(XearSDK.ProcessInfo info);

        /// <summary>
        /// Each event has a single slot. Registering replaces the previous handler instead of
        /// adding to it, and unregistering sets the slot to null so ?.Invoke drops the event.
        /// </summary>
        public void UnregisterEventDeviceState() => FnPtrDevState = null;
        public void RegisterEventDeviceState(FuncPtrDeviceState fnPtr) => FnPtrDevState = new FuncPtrDeviceState(fnPtr);

        public void UnregisterEventDefaultDevice() => FnPtrDefaultDev = null;
        public void RegisterEventDefaultDevice(FuncPtrDefaultDevice fnPtr) => FnPtrDefaultDev = new FuncPtrDefaultDevice(fnPtr);

        public void UnregisterEventDefaultFormat() => FnPtrDefaultFmt = null;
        public void RegisterEventDefaultFormat(FuncPtrDefaultFormat fnPtr) => FnPtrDefaultFmt = new FuncPtrDefaultFormat(fnPtr);

        public void UnregisterEventDeviceVolume() => FnPtrDevVol = null;
        public void RegisterEventDeviceVolume(FuncPtrDeviceVolume fnPtr) => FnPtrDevVol = new FuncPtrDeviceVolume(fnPtr);

        public void UnregisterEventEffectValue() => FnPtrEffectVal = null;
        public void RegisterEventEffectValue(FuncPtrEffectValue fnPtr) => FnPtrEffectVal = new FuncPtrEffectValue(fnPtr);

        public void UnregisterEventAudioSession() => FnPtrAudSes = null;
        public void RegisterEventAudioSession(FuncPtrAudioSession fnPtr) => FnPtrAudSes = new FuncPtrAudioSession(fnPtr);

        public void DeregisterEventForegroundProcessInfo() => FnPtrForegndInfo = null;
        public void RegisterEventForegroundProcessInfo(FuncPtrForegroundProcessInfo fnPtr) => FnPtrForegndInfo = new FuncPtrForegroundProcessInfo(fnPtr);

        /// <summary>
        /// Written by the Register/Unregister methods and read inside the Dispatcher actions queued
        /// by EventCallbackDispatcher.
        /// </summary>
        private FuncPtrDeviceState      FnPtrDevState;
        private FuncPtrDefaultDevice    FnPtrDefaultDev;
        private FuncPtrDefaultFormat    FnPtrDefaultFmt;
        private FuncPtrDeviceVolume     FnPtrDevVol;
        private FuncPtrEffectValue      FnPtrEffectVal;
        private FuncPtrAudioSession     FnPtrAudSes;
        private FuncPtrForegroundProcessInfo FnPtrForegndInfo;
        #endregion

        /// <summary>
        /// With doReg true, it returns the dispatcher delegate plus this window's handle. With
        /// false, it returns a null callback and zero user data, which Window_Closing uses to stop
        /// delivery.
        /// </summary>
        private XearSDK.EventSettings CreateEventSettings(bool doReg)
        {
            XearSDK.EventSettings eventSettings = default(XearSDK.EventSettings);

            eventSettings.Callback = doReg ? EventCallbackFuncPtr : null;
            eventSettings.UserData = doReg 
                ? new WindowInteropHelper(GetWindow(this)).EnsureHandle() 
                : IntPtr.Zero;

            return eventSettings;
        }

        /// <summary>
        /// Binds every delegate slot to this window's handler methods.
        /// </summary>
        private void RegisterCallbackFunction()
        {
            RegisterEventDeviceState(this.OnDeviceStateChanged);
            RegisterEventDefaultDevice(this.OnDefaultDeviceChanged);
            RegisterEventDefaultFormat(this.OnDefaultFormatChanged);
            RegisterEventDeviceVolume(this.OnDeviceVolumeChanged);
            RegisterEventEffectValue(this.OnEffectValueChanged);
            RegisterEventAudioSession(this.OnAudioSessionChanged);
            RegisterEventForegroundProcessInfo(this.OnForegroundChanged);
        }

        /// <summary>
        /// Dispatch the event callback to the specific event.
        /// </summary>
        /// <param name="cbType"></param>
        /// <param name="audEndptUID"></param>
        /// <param name="datType"></param>
        /// <param name="arrLen"></param>
        /// <param name="arrDat"></param>
        /// <param name="usrDat"></param>
        private void EventCallbackDispatcher(XearSDK.CmCallbackType cbType, Guid audEndptUID, XearSDK.CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat)
        {
            // The handle passed in user data is mapped back to the window through its HwndSource.
            // Events with zero user data, or with a handle that no longer belongs to a MainWindow,
            // are dropped.
            if (usrDat != IntPtr.Zero && HwndSource.FromHwnd(usrDat)?.RootVisual is MainWindow mainWindow)
            {
                object csArrDat;  // C# type of @arrDat

                /* Convert @arrDat ... */
                if (XearSDK.ToCSWrappedArray(datType, arrLen, arrDat, out csArrDat))
                {
                    Console.WriteLine("EventCallbackDispatcher(): {0}", cbType.ToString());
                    
                    switch (cbType)
                    {
                        /* For Dynamic Lighting System devices only */
                        case XearSDK.CmCallbackType.CCT_SystemDynamicLighting:
                            break;
                        case XearSDK.CmCallbackType.CCT_DeviceState:
                            // InvokeAsync queues the work on the UI thread without blocking the
                            // SDK's calling thread. The delegate slot is read when the queued
                            // action runs, so a handler unregistered in between is not called.
                            mainWindow.Dispatcher.InvokeAsync(
                                () => {
                                    FnPtrDevState?.Invoke(audEndptUID, (XearSDK.CmDeviceState)((int[])csArrDat)[0]);
                                });
                            break;
                        case XearSDK.CmCallbackType.CCT_DefaultDevice:
                            mainWindow.Dispatcher.InvokeAsync(
                                () => {
                                    FnPtrDefaultDev?.Invoke(audEndptUID);
                                });
                            break;
                        case XearSDK.CmCallbackType.CCT_DefaultFormat:
                            mainWindow.Dispatcher.InvokeAsync(
                                () => {
                                    FnPtrDefaultFmt?.Invoke(audEndptUID);
                                });
                            break;
                        case XearSDK.CmCallbackType.CCT_DeviceVolume:
                            mainWindow.Dispatcher.InvokeAsync(
                                () => {
                                    FnPtrDevVol?.Invoke(audEndptUID);
                                });
                            break;
                        case XearSDK.CmCallbackType.CCT_EffectValue:
                            mainWindow.Dispatcher.InvokeAsync(
                                () => {
                                    // Only the first property name is forwarded, even if the
                                    // native array holds more than one.
                                    FnPtrEffectVal?.Invoke(audEndptUID, ((string[])csArrDat)[0]);
                                });
                            break;
                        case XearSDK.CmCallbackType.CCT_AudioSession:
                            mainWindow.Dispatcher.InvokeAsync(
                                () => {
                                    FnPtrAudSes?.Invoke(audEndptUID);
                                });
                            break;
                        case XearSDK.CmCallbackType.CCT_Foreground:
                            mainWindow.Dispatcher.InvokeAsync(
                                () => {
                                    FnPtrForegndInfo?.Invoke(((XearSDK.ProcessInfo[])csArrDat)[0]);
                                });
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. It closes the sub-window first, if that
        /// window asks to be closed, so that it does not outlive the device it shows.
        /// </summary>
        private async void OnDeviceStateChanged(Guid audEndptUID, XearSDK.CmDeviceState state)
        {
            Console.WriteLine($"[OnDeviceStateChanged] audEndptUID: {audEndptUID.ToString()}, state: {state.ToString()}");

            CloseSubWindowOnDeviceChange();

            // Only the 500 ms debounce timer is started here; the rebuild itself happens once
            // events stop arriving.
            await Task.Run(() =>
            {
                DeviceChangedDebouncer();
            });
        }

        /// <summary>
        /// Bursts of default-device changes collapse into one RefreshDefaultDeviceIcon call, made
        /// 500 ms after the last one.
        /// </summary>
        private async void OnDefaultDeviceChanged(Guid audEndptUID)
        {
            Console.WriteLine($"[OnDefaultDeviceChanged] audEndptUID: {audEndptUID.ToString()}");

            await Task.Run(() =>
            {
                DefaultDeviceDebouncer();
            });
        }

        /// <summary>
        /// A format change only asks the open sub-window to refresh; the consoles are not updated.
        /// </summary>
        private async void OnDefaultFormatChanged(Guid audEndptUID)
        {
            Console.WriteLine($"[OnDefaultFormatChanged] audEndptUID: {audEndptUID.ToString()}");

            await Task.Run(() =>
            {
                RefreshSubWindow();
            });
        }

        /// <summary>
        /// The volume refresh is moved to a pool thread; RefreshEndpointControl then hands the work
        /// back to the UI thread with Dispatcher.Invoke.
        /// </summary>
        private async void OnDeviceVolumeChanged(Guid audEndptUID)
        {
            Console.WriteLine($"[OnDeviceVolumeChanged] audEndptUID: {audEndptUID.ToString()}");

            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, XearSDK.CmCallbackType.CCT_DeviceVolume);
            });
        }

        /// <summary>
        /// Change events for these property names are dropped before they are logged, checked
        /// against the profile, or used to refresh panels.
        /// </summary>
        private static readonly List<string> IgnorePropertyList = new List<string>
        {
            "HeadTracking_OrientationYaw",
            "HeadTracking_OrientationPitch",
            "HeadTracking_OrientationRoll",
            "SS_LF_ANGLE",
            "SS_RF_ANGLE",
            "SS_LS_ANGLE",
            "SS_RS_ANGLE",
            "SS_LB_ANGLE",
            "SS_RB_ANGLE",
            "SS_C_ANGLE",
            "SS_LFE_ANGLE",
            "SS_LF_DIST",
            "SS_RF_DIST",
            "SS_LS_DIST",
            "SS_RS_DIST",
            "SS_LB_DIST",
            "SS_RB_DIST",
            "SS_C_DIST",
            "SS_LFE_DIST"
        };

        /// <summary>
        /// Matching is ordinal, so only exact, case-sensitive names are ignored;
        /// "headtracking_orientationyaw" would still pass through.
        /// </summary>
        private static readonly HashSet<string> IgnorePropertySet =
        new HashSet<string>(IgnorePropertyList, StringComparer.Ordinal);

        /// <summary>
        /// Queues the property for the debounced profile check first, then refreshes the console's
        /// effect panel and the sub-window's view of that property on a pool thread.
        /// </summary>
        private async void OnEffectValueChanged(Guid audEndptUID, string prop)
        {
            if (IgnorePropertySet.Contains(prop))
            {
                return;
            }

            Console.WriteLine($"[OnEffectValueChanged] audEndptUID: {audEndptUID.ToString()}, prop: {prop}");

            ProfileChangedDebouncer(audEndptUID, prop);

            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, prop);
                RefreshSubWindow(prop);
            });
        }

        /// <summary>
        /// Session changes refresh only the session panel of the console whose UID matches.
        /// </summary>
        private async void OnAudioSessionChanged(Guid audEndptUID)
        {
            Console.WriteLine($"[OnAudioSessionChanged] audEndptUID: {audEndptUID.ToString()}");

            await Task.Run(() =>
            {
                RefreshEndpointControl(audEndptUID, XearSDK.CmCallbackType.CCT_AudioSession);
            });
        }

        /// <summary>
        /// Logs the executable file name and full path, then looks for an auto-switch binding for
        /// that path on a pool thread.
        /// </summary>
        private async void OnForegroundChanged(XearSDK.ProcessInfo info)
        {
            var processName = System.IO.Path.GetFileName(info.FilePath);
            Helpers.LogHelper.Debug("Process Info: " + processName);
            Helpers.LogHelper.Debug("Process Path: " + info.FilePath);

            await Task.Run(() =>
            {
                CheckProfileAutoSwitch(info);
            });
        }

        /// <summary>
        /// Refresh the taskbar Icon of the default device
        /// </summary>
        private void RefreshDefaultDeviceIcon()
        {
            Console.WriteLine("Refresh Default Device Icon");

            // Queued asynchronously, so the sub-window refresh does not wait on the jack refresh
            // below.
            RefreshSubWindow();

            this.Dispatcher.Invoke(new Action(() =>
            {
                // Only consoles on the canvas are refreshed, which means hidden consoles are
                // skipped. ToList takes a snapshot before iterating.
                foreach (EndpointConsole child in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                {
                    child.RefreshPanelJackInformation();
                }
            }));
        }

        /// <summary>
        /// The whole body runs on the UI thread. Only CCT_DeviceVolume and CCT_AudioSession have
        /// effect; any other eventID, or an empty canvas, does nothing.
        /// </summary>
        private void RefreshEndpointControl(Guid audEndptUID, XearSDK.CmCallbackType eventID = XearSDK.CmCallbackType.CCT_Unknown)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList().Count == 0)
                    return;

                if (eventID == Zalrerel.XearSDK.CmCallbackType.CCT_DeviceVolume)
                {
                    // The lookup searches epConsoleList, so a console that is hidden but still
                    // listed is refreshed too; an unknown UID is ignored.
                    var console = GetEndpointConsole(audEndptUID);
                    if (console != null)
                    {
                        console.RefreshPanelMute();
                        console.RefreshPanelVolume();
                    }
                    return;
                }

                if (eventID == Zalrerel.XearSDK.CmCallbackType.CCT_AudioSession)
                {
                    var console = GetEndpointConsole(audEndptUID);
                    if(console != null)
                    {
                        console.RefreshPanelSession();
                    }
                    return;
                }
            }));
        }

        /// <summary>
        /// Selected over the enum overload whenever a property name is passed. It refreshes only
        /// the effect panel for that property, and does nothing when no console has the UID.
        /// </summary>
        private void RefreshEndpointControl(Guid audEndptUID, string propName)
        {
            var console = GetEndpointConsole(audEndptUID);
            if (console != null)
            {
                console.RefreshPanelEffect(propName);
            }
        }

        /// <summary>
        /// Called on the debounce timer's thread. It blocks that thread for 100 ms, then rebuilds
        /// everything on the UI thread in dependency order: devices, HID states, console list,
        /// canvas, sub-window, tray.
        /// </summary>
        private void AudioEndpointRemovalArrivalCallback()
        {
            Task.Delay(100).Wait(); // sleep 100ms to wait for AudioEndpoint Init.
            this.Dispatcher.Invoke(new Action(() =>
            {
                DriverInstance.getInstance().RebuildAllDeviceList();
                this.InitHIDDevice();

                this.RebuildEndpointConsoleList();
                this.RefreshCanvas();
                this.RefreshSubWindow();

                this.RefreshSystemTray();
            }));
        }

        /// <summary>
        /// Matches the foreground executable path exactly, using case-sensitive string equality.
        /// The first matching template wins, and no match leaves the profile unchanged.
        /// </summary>
        private void CheckProfileAutoSwitch(XearSDK.ProcessInfo info)
        {
            Helpers.LogHelper.Trace();
            
            AutoSwitchTemplate matchedTemplate = DriverInstance.getInstance().AutoSwitchCollection.Find(x => x.appPath == info.FilePath);
            if (matchedTemplate != null)
            {
                Helpers.LogHelper.Debug("FilePath Matched, Auto Switch.");
                DriverInstance.getInstance().ProfileChanged(matchedTemplate.bindingProfileName);
                RefreshProfileButton();
            }
        }

        /// <summary>
        /// Trailing-edge debounce: each call restarts a 500 ms one-shot timer. For events at 0, 200
        /// and 400 ms, RefreshDevice runs once, at about 900 ms.
        /// </summary>
        private void DeviceChangedDebouncer()
        {
            if (deviceChangedDebouncer == null)
            {
                deviceChangedDebouncer = new System.Timers.Timer(500);
                deviceChangedDebouncer.Elapsed += (s, e) =>
                {
                    RefreshDevice();
                };
                // AutoReset false makes the timer fire only once per countdown instead of
                // repeating every 500 ms.
                deviceChangedDebouncer.AutoReset = false;
            }
            deviceChangedDebouncer.Stop();
            deviceChangedDebouncer.Start();
        }

        private System.Timers.Timer deviceChangedDebouncer;

        /// <summary>
        /// Runs on a timer thread. Clearing the field makes the next device event create a fresh
        /// timer.
        /// </summary>
        private void RefreshDevice()
        {
            deviceChangedDebouncer?.Stop();
            deviceChangedDebouncer = null;

            AudioEndpointRemovalArrivalCallback();
        }

        /// <summary>
        /// Same debounce as DeviceChangedDebouncer, applied to default-device events and ending in
        /// RefreshDefaultDevice.
        /// </summary>
        private void DefaultDeviceDebouncer()
        {
            if (defaultDeviceDebouncer == null)
            {
                defaultDeviceDebouncer = new System.Timers.Timer(500);
                defaultDeviceDebouncer.Elapsed += (s, e) =>
                {
                    RefreshDefaultDevice();
                };
                defaultDeviceDebouncer.AutoReset = false;
            }
            defaultDeviceDebouncer.Stop();
            defaultDeviceDebouncer.Start();
        }

        private System.Timers.Timer defaultDeviceDebouncer;

        /// <summary>
        /// Discards the timer before refreshing, so an event that arrives during the refresh starts
        /// a new countdown.
        /// </summary>
        private void RefreshDefaultDevice()
        {
            defaultDeviceDebouncer?.Stop();
            defaultDeviceDebouncer = null;
            
            RefreshDefaultDeviceIcon();
        }

        /// <summary>
        /// Unlike the other debouncers, this one accumulates every (UID, property) pair. All pairs
        /// received since the last fire are checked together 500 ms after the last change.
        /// </summary>
        private void ProfileChangedDebouncer(Guid audEndptUID, string propertyName)
        {
            // The timer thread reads and clears the queue under the same lock.
            lock (propertyChangedList)
            {
                if (profileChangedDebouncer == null)
                {
                    profileChangedDebouncer = new System.Timers.Timer(500);
                    profileChangedDebouncer.Elapsed += (s, e) =>
                    {
                        CheckProfileProperty();
                    };
                    profileChangedDebouncer.AutoReset = false;
                }
                propertyChangedList.Add((audEndptUID, propertyName));
                profileChangedDebouncer.Stop();
                profileChangedDebouncer.Start();
            }
        }

        /// <summary>
        /// Also serves as the lock object that guards profileChangedDebouncer; it is never
        /// reassigned in this class.
        /// </summary>
        private List<(Guid audEndptUID, string propertyName)> propertyChangedList = new List<(Guid audEndptUID, string propertyName)>();
        private System.Timers.Timer profileChangedDebouncer;

        /// <summary>
        /// Checks pairs in arrival order and stops at the first pair for which CheckProfileChanged
        /// returns true. For pairs A, B and C where B returns true, C is never checked. Either way,
        /// the queue ends up empty.
        /// </summary>
        private void CheckProfileProperty()
        {
            Helpers.LogHelper.Trace();

            // The lock is held during the DriverInstance calls, so ProfileChangedDebouncer blocks
            // until the check finishes.
            lock (propertyChangedList)
            {
                profileChangedDebouncer?.Stop();
                profileChangedDebouncer = null;

                Helpers.LogHelper.Debug($"propertyChangedList Count: {propertyChangedList.Count}");
                foreach (var pair in propertyChangedList)
                {
                    Helpers.LogHelper.Debug("Check Property Name: " + pair.propertyName);
                    if (DriverInstance.getInstance().CheckProfileChanged(pair.audEndptUID, pair.propertyName))
                    {
                        RefreshProfileButton();
                        propertyChangedList.Clear();
                        break;
                    }
                }
                propertyChangedList.Clear();
            }
        }

        /// <summary>
        /// HIDeventCallback compares byte 0 of each report with reportID_XearHID and htReportID,
        /// and byte 1 with the ht* command values.
        /// </summary>
        const byte reportID_XearHID = 0xed;
        const byte reportID_XSH = 2;

        const byte htReportID = 0x55;
        const byte htCommandID = 0x6f;
        const byte htBatteryID = 0x65;
        const byte htCoordinateQ4 = 0x87;
        const byte htCoordinateRAW = 0x88;

        /// <summary>
        /// Last button state seen for each HID endpoint handle; comparing against it lets a press
        /// trigger once instead of on every report.
        /// </summary>
        private Dictionary<IntPtr, ButtonState> _lastStateDict;

        /// <summary>
        /// None is the value stored for a handle not seen since the last InitHIDDevice, and it is
        /// treated like Released.
        /// </summary>
        private enum ButtonState
        {
            None,
            Pressed,
            Released
        }

        /// <summary>
        /// Runs on the HID SDK's thread and calls DriverInstance directly, without dispatching. It
        /// copies the report, logs it as hex, dispatches on bytes 0 and 1, and then, for 5-byte
        /// reports, runs the button edge detection.
        /// </summary>
        private void HIDeventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, HIDSDK.CmHIDEventID eventID, IntPtr data, int dataSize, IntPtr userData)
        {
            if (userData != IntPtr.Zero)
            {
                // Marshal.Copy copies dataSize bytes from the native buffer, so the report can be
                // read after the native call returns.
                byte[] dat = new byte[dataSize];
                Marshal.Copy(data, dat, 0, dataSize);

                var hidDevices = DriverInstance.getInstance().GetHIDDeviceList();
                // The device lookup only labels the log line; an unknown handle gives an empty
                // label and does not stop processing.
                var hidDevice = hidDevices.Find(x => x.hidEndpointObj == hidEndpointObj);
                string vidpid = string.Empty;
                if (hidDevice != null)
                {
                    // X4 pads to four hex digits, so a vendor ID of 1 prints as 0x0001.
                    vidpid = $"VID: 0x{hidDevice.vendorID:X4}, PID: 0x{hidDevice.productID:X4}";
                }

                StringBuilder dataString = new StringBuilder();

                dataString.Append($"[HIDCallback] hidEndpointObj: {hidEndpointObj}, {vidpid}\ndata:");
                for (int i = 0; i < dat.Length; i++)
                {
                    dataString.Append(" " + dat[i].ToString("X2"));
                }

                Console.WriteLine(dataString.ToString());
                if (dat[0] == htReportID)
                {
                    // Byte 2 is always passed to UpdateDeviceStatus. When bytes 2–4 are also 0xC9
                    // 0xFF 0xFF, the code treats the report as a recenter command and resets head
                    // tracking.
                    if (dat[1] == htCommandID)
                    {
                        Console.WriteLine($"Received HID response: 0x{dat[2]:X2}");

                        DriverInstance.getInstance().UpdateDeviceStatus(dat[2]);
                        if (dat[2] == 0xC9 && dat[3] == 0xFF && dat[4] == 0xFF)
                        {
                            Console.WriteLine("Received Recenter button command");
                            DriverInstance.getInstance().HeadTrackingReset();
                        }
                    }
                    else if (dat[1] == htCoordinateQ4 || dat[1] == htCoordinateRAW)
                    {
                        // Coordinate reports only record the arrival time; Environment.TickCount
                        // is in milliseconds and wraps to negative after about 24.9 days of
                        // uptime.
                        DriverInstance.getInstance().lastHIDTime = Environment.TickCount;
                    }
                    else if (dat[1] == htBatteryID)
                    {
                        // Bytes 2 and 3 become the percentage and charging arguments of
                        // UpdateBatteryInfo.
                        Helpers.LogHelper.Debug($"hidObj {hidEndpointObj} Received Data: {dat[0]:X2} {dat[1]:X2} {dat[2]:X2} {dat[3]:X2}");
                        DriverInstance.getInstance().UpdateDeviceStatus();
                        UpdateBatteryInfo(hidEndpointObj, dat[2], dat[3]);
                    }
                }
                else if (dat[0] == reportID_XearHID)
                {
                    // Byte 1 of this report ID is passed on as the property identifier.
                    DriverInstance.getInstance().OnHID_PropertyChanged(hidEndpointObj, dat[1]);
                }


                // HID Jack Callback
                if (dataSize == 5)
                {
                    // A 5-byte report reaches this point even if an earlier branch has already
                    // handled it; a null jack list skips the check.
                    var list = DriverInstance.getInstance().FindJacksByHID(hidEndpointObj);
                    if (list != null)
                    {
                        // InitHIDDevice clears the button states on the UI thread under the same lock.
                        lock (_lastStateDict)
                        {
                            foreach (var jack in list)
                            {
                                // Only jacks that carry the CLC_SpeakerShifter license and whose
                                // string50 contains one of the listed model strings are checked.
                                // Each model string has its own bit in byte 2.
                                if (jack.licenseCategoryList.Contains(Zalrerel.XearSDK.CmLicenseCategory.CLC_SpeakerShifter))
                                {
                                    if (jack.string50.Contains("CMA130"))
                                    {
                                        // Bit 0x04 of byte 2 holds the button state: 0x04 means
                                        // pressed, 0 means released.
                                        byte VSS_State = dat[2];
                                        ButtonState currentState;

                                        if ((VSS_State & 0x04) == 0x04)
                                        {
                                            currentState = ButtonState.Pressed;
                                        }
                                        else if ((VSS_State & 0x04) == 0x00)
                                        {
                                            currentState = ButtonState.Released;
                                        }
                                        else
                                        {
                                            currentState = ButtonState.None;
                                        }

                                        if (!_lastStateDict.ContainsKey(hidEndpointObj))
                                        {
                                            _lastStateDict.Add(hidEndpointObj, ButtonState.None);
                                        }

                                        // Triggers only on a transition from Released or None to
                                        // Pressed. Reports of pressed, pressed, released, pressed
                                        // trigger on the first and fourth only, so a held button
                                        // does not repeat.
                                        if (_lastStateDict[hidEndpointObj] != ButtonState.Released && _lastStateDict[hidEndpointObj] != ButtonState.None)
                                        {
                                            // Nothing to do.
                                        }
                                        else
                                        {
                                            if (currentState == ButtonState.Pressed)
                                            {
                                                Helpers.LogHelper.Debug("Button pressed, Triggered 7.1 VSS");
                                                DriverInstance.getInstance().OnHID_PropertyChanged(hidEndpointObj);
                                            }
                                        }
                                        // The state is stored per handle, not per jack. If several
                                        // jacks on one handle match, the later ones see Pressed,
                                        // so one report triggers at most once per handle.
                                        _lastStateDict[hidEndpointObj] = currentState;
                                    }
                                    else if (jack.string50.Contains("CMA181") || jack.string50.Contains("CMA203"))
                                    {
                                        // Same edge detection as above, but for these model
                                        // strings the button is bit 0x01 of byte 2.
                                        byte VSS_State = dat[2];
                                        ButtonState currentState;

                                        if ((VSS_State & 0x01) == 0x01)
                                        {
                                            currentState = ButtonState.Pressed;
                                        }
                                        else if ((VSS_State & 0x01) == 0x00)
                                        {
                                            currentState = ButtonState.Released;
                                        }
                                        else
                                        {
                                            currentState = ButtonState.None;
                                        }

                                        if (!_lastStateDict.ContainsKey(hidEndpointObj))
                                        {
                                            _lastStateDict.Add(hidEndpointObj, ButtonState.None);
                                        }

                                        if (_lastStateDict[hidEndpointObj] != ButtonState.Released && _lastStateDict[hidEndpointObj] != ButtonState.None)
                                        {
                                            // Nothing to do.
                                        }
                                        else
                                        {
                                            if (currentState == ButtonState.Pressed)
                                            {
                                                Helpers.LogHelper.Debug("Button pressed, Triggered 7.1 VSS");
                                                DriverInstance.getInstance().OnHID_PropertyChanged(hidEndpointObj);
                                            }
                                        }
                                        _lastStateDict[hidEndpointObj] = currentState;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Sub Window Operation
        /// <summary>
        /// Refresh hooks for the open sub-window's content. Each has one slot, and an empty slot
        /// makes the refresh a no-op.
        /// </summary>
        public delegate void FuncPtrRefresh();
        public delegate void FuncPtrRefreshEffect(string prop);

        public void RegisterEventRefresh(FuncPtrRefresh fnPtr) => FnPtrRefresh = new FuncPtrRefresh(fnPtr);
        public void UnregisterEventRefresh() => FnPtrRefresh = null;

        public void RegisterEventRefreshEffect(FuncPtrRefreshEffect fnPtr) => FnPtrRefreshEffect = new FuncPtrRefreshEffect(fnPtr);
        public void UnregisterEventRefreshEffect() => FnPtrRefreshEffect = null;

        private FuncPtrRefresh FnPtrRefresh;
        private FuncPtrRefreshEffect FnPtrRefreshEffect;

        /// <summary>
        /// Centers the dialog on the application's main window. For a parent at Left 100 with Width
        /// 1366 and a dialog of Width 400, left = 100 + 483 = 583. ShowDialog blocks until the
        /// dialog closes, after which the field is cleared and focus returns here.
        /// </summary>
        public void OpenSubWindow(System.Windows.Controls.UserControl userControl)
        {
            subWindow = new ElmeZa.UI.ControlWindow.SubWindow(userControl, true);
            var parentWindow = System.Windows.Application.Current.MainWindow;
            double left = parentWindow.Left + ((parentWindow.Width - subWindow.Width) / 2);
            double top = parentWindow.Top + ((parentWindow.Height - subWindow.Height) / 2);
            subWindow.Left = left;
            subWindow.Top = top;
            subWindow.Owner = this;
            subWindow.ShowDialog();
            subWindow = null;

            this.Activate();
            this.Focus();
        }

        /// <summary>
        /// Non-null only while a dialog opened by OpenSubWindow is showing;
        /// CloseSubWindowOnDeviceChange and RefreshLang rely on this.
        /// </summary>
        SubWindow subWindow;

        /// <summary>
        /// InvokeAsync lets pool and timer threads request a refresh without waiting on the UI
        /// thread.
        /// </summary>
        private void RefreshSubWindow()
        {
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                FnPtrRefresh?.Invoke();
            }));
        }

        private void RefreshSubWindow(string prop)
        {
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                FnPtrRefreshEffect?.Invoke(prop);
            }));
        }

        /// <summary>
        /// The sub-window decides for itself whether a device change ends it. Closing it returns
        /// ShowDialog in OpenSubWindow, which then clears the field.
        /// </summary>
        private void CloseSubWindowOnDeviceChange()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (subWindow != null)
                {
                    if (subWindow.IsNeedToClosed())
                    {
                        subWindow.Close();
                    }
                }
            }));
        }
        #endregion

        /// <summary>
        /// Acts only when HideAppWhenNoDeviceDetected is 1; any other value leaves the tray and
        /// window as they are. With no device, only a window in the Normal state is hidden, so a
        /// minimized one stays as it is.
        /// </summary>
        public void RefreshSystemTray()
        {
            if (DriverInstance.getInstance().configManager.jsonAppConfig.HideAppWhenNoDeviceDetected == 1)
            {
                if (DriverInstance.getInstance().IsAnyZalreRelDevice())
                {
                    _systemTray.ShowTray(true);
                }
                else
                {
                    if (WindowState == WindowState.Normal)
                    {
                        Hide();
                    }
                    // Refresh context menu and show systemtray.
                    _systemTray.ShowTray(false);
                }
            }
        }

        /// <summary>
        /// The window is restored only when HideAppWhenNoDeviceDetected is 1 and a device is
        /// present; in every other case, the wake-up request does nothing here.
        /// </summary>
        public void WakeUpBySingleInstance()
        {
            if (DriverInstance.getInstance().configManager.jsonAppConfig.HideAppWhenNoDeviceDetected == 1)
            {
                if (DriverInstance.getInstance().IsAnyZalreRelDevice())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        WindowState = WindowState.Normal;
                        Show();
                        Activate();
                    }));
                }
            }
        }

        public void RefreshProfileButton()
        {
            Helpers.LogHelper.Trace();

            Button_Profile.Refresh();
        }

        /// <summary>
        /// Updates only the consoles on the canvas, which excludes hidden ones, plus the open
        /// sub-window if there is one.
        /// </summary>
        public void RefreshLang()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                foreach (EndpointConsole child in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                {
                    child.RefreshLang();
                }

                if (subWindow != null)
                {
                    subWindow.RefreshLang();
                }
            }));
        }

        /// <summary>
        /// Runs Task.Run, then Dispatcher.Invoke, so the HID callback thread does not wait for the
        /// UI. Only shown consoles whose head-tracking handle is non-zero and equals hidObj are
        /// updated.
        /// </summary>
        private async void UpdateBatteryInfo(IntPtr hidObj, int percentage, int charging)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (EndpointConsole child in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                    {
                        if (child.devInfo.HeadTrackingHIDObj == hidObj && child.devInfo.HeadTrackingHIDObj != IntPtr.Zero)
                        {
                            child.RefreshPanelBattery(percentage, charging);
                        }
                    }
                }));
            });
        }

        #region Endpoint Console
        /// <summary>
        /// Holds a console for every current device, hidden or shown. It is sorted by orderInCanvas
        /// after each rebuild and redraw.
        /// </summary>
        private List<EndpointConsole> epConsoleList = new List<EndpointConsole>();
        /// <summary>
        /// Guards the rebuild and the canvas fill against each other.
        /// </summary>
        private readonly object consoleListLock = new object();

        /// <summary>
        /// With no saved order, order follows device index, and a device is shown if it has more
        /// than one license category or shares a USB instance ID with one that does. For A (2
        /// categories, USB X), B (1, X) and C (1, Y), A and B are shown and C is hidden.
        /// </summary>
        private void RebuildEndpointConsoleList()
        {
            epConsoleList.Clear();

            lock (consoleListLock)
            {
                var deviceList = DriverInstance.getInstance().GetDeviceList();
                List<string> orderList = DriverInstance.getInstance().LoadAllOrder();

                if (orderList.Count == 0)
                {
                    Console.WriteLine("There have no order list. Build new one.");
                    for (int i = 0; i < deviceList.Count(); i++)
                    {
                        EndpointConsole child = new EndpointConsole(deviceList[i]);
                        child.orderInCanvas = i;
                        if (deviceList[i].licenseCategoryList.Count > 1)
                        {
                            child.isShow = true;
                        }
                        else
                        {
                            var usbInstanceID = deviceList[i].usbDeviceInstanceID;
                            for (int j = 0; j < deviceList.Count(); j++)
                            {
                                if (j != i)
                                {
                                    if (deviceList[j].usbDeviceInstanceID.Equals(usbInstanceID) && deviceList[j].licenseCategoryList.Count > 1)
                                    {
                                        child.isShow = true;
                                        break;
                                    }
                                }
                            }
                        }
                        DriverInstance.getInstance().SaveEndpointShow(deviceList[i].instanceID, child.isShow);
                        epConsoleList.Add(child);

                        orderList.Add(deviceList[i].instanceID);
                    }

                    DriverInstance.getInstance().SaveAllOrder(orderList);
                }
                else
                {
                    Console.WriteLine("Order list exist.");

                    // An existing order is reused: known devices keep their saved index, and new
                    // ones are appended. For saved [A, B] and devices [C, A], C gets order 2, the
                    // list becomes [A, B, C], and B keeps its slot.
                    for (int i = 0; i < deviceList.Count; i++)
                    {
                        EndpointConsole child = new EndpointConsole(deviceList[i]);

                        if (!orderList.Contains(deviceList[i].instanceID))
                        {
                            child.orderInCanvas = orderList.Count;
                            orderList.Add(deviceList[i].instanceID);
                        }
                        else
                        {
                            // FindIndex returns the first match, so an ID saved twice resolves to
                            // its earlier position.
                            child.orderInCanvas = orderList.FindIndex(x => x.Equals(deviceList[i].instanceID));
                        }

                        var showValue = DriverInstance.getInstance().LoadEndpointShow(deviceList[i].instanceID);
                        // A value of -1 marks a device with no saved visibility; it is shown only
                        // if it has more than one license category, without the USB sibling check
                        // used on first run. A value of 0 hides the device, and any other value
                        // shows it.
                        switch (showValue)
                        {
                            case -1: // New device
                                if (deviceList[i].licenseCategoryList.Count > 1)
                                {
                                    child.isShow = true;

                                }
                                else
                                {
                                    child.isShow = false;
                                }
                                DriverInstance.getInstance().SaveEndpointShow(child.devInfo.instanceID, child.isShow);
                                break;
                            case 0:
                                child.isShow = false;
                                break;
                            default:
                                child.isShow = true;
                                break;
                        }

                        epConsoleList.Add(child);
                    }

                    DriverInstance.getInstance().SaveAllOrder(orderList);
                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. It places the shown consoles from left to right, each one its
        /// Width plus 10 px after the previous one. For widths 300 and 300, the lefts are 0 and 310
        /// and the canvas is 620 wide. Hidden consoles leave the canvas.
        /// </summary>
        public void RefreshCanvas()
        {
            Console.WriteLine("RebuildCanvasFromConsoleList()");
            this.Dispatcher.Invoke(new Action(() =>
            {
                EndpointControlCanvas.Children.Clear();
                EndpointControlCanvas.Width = 0;
                lock (consoleListLock)
                {
                    int index = 0;

                    epConsoleList = epConsoleList.OrderBy(child => child.orderInCanvas).ToList();

                    for (int i = 0; i < epConsoleList.Count; i++)
                    {
                        if (epConsoleList[i].isShow)
                        {
                            Canvas.SetLeft(epConsoleList[i], index);
                            Canvas.SetTop(epConsoleList[i], 0);

                            EndpointControlCanvas.Children.Add(epConsoleList[i]);

                            index += (int)epConsoleList[i].Width + 10;

                            EndpointControlCanvas.Width = index;
                            Console.WriteLine($"EndpointControlCanvas.Width: {EndpointControlCanvas.Width}");
                        }
                    }
                }
                this.AutoSize();
            }));
        }

        /// <summary>
        /// The UID must belong to a console in epConsoleList, because Find returns null otherwise.
        /// The choice is saved by instance ID, then the canvas is redrawn.
        /// </summary>
        public void ShowDevice(bool isShow, Guid audEndptUID)
        {
            var ep = epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);
            ep.isShow = isShow;
            DriverInstance.getInstance().SaveEndpointShow(ep.devInfo.instanceID, ep.isShow);
            RefreshCanvas();
        }

        /// <summary>
        /// Snaps the consoles on the canvas into order at multiples of ControlGap; the third
        /// console lands at 640, unlike RefreshCanvas, which spaces by width plus 10.
        /// </summary>
        public void AlignConsole()
        {
            Console.WriteLine("AlignConsole()");
            var sortedChildren = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
            sortedChildren = sortedChildren.OrderBy(child => child.orderInCanvas).ToList();
            for (int i = 0; i < sortedChildren.Count; i++)
            {
                Canvas.SetLeft(sortedChildren[i], i * ControlGap);
            }
        }

        /// <summary>
        /// Takes a snapshot of the canvas consoles sorted by their current x position.
        /// OnEndpointConsoleOrderdChanged uses its indices, so this must be called first.
        /// </summary>
        public void OnEndpointConsoleMoved()
        {
            tempConsoleList.Clear();
            tempConsoleList = EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList();
            tempConsoleList = tempConsoleList.OrderBy(child => Canvas.GetLeft(child)).ToList();
        }

        private List<EndpointConsole> tempConsoleList = new List<EndpointConsole>();

        /// <summary>
        /// Swaps orderInCanvas with at most one neighbour per call, once the dragged console has
        /// passed that neighbour's left edge. The leftmost console checks this only when moving
        /// right and the rightmost only when moving left.
        /// </summary>
        public void OnEndpointConsoleOrderdChanged(EndpointConsole epConsole, double movedPixel)
        {
            // A console shown alone has no neighbour to swap with.
            if (tempConsoleList.Count > 1 && tempConsoleList.Contains(epConsole))
            {
                var currentConsole = tempConsoleList.Find(x => x == epConsole);
                var currentIndex = tempConsoleList.FindIndex(x => x == epConsole);

                bool isChanged = false;
                if (currentIndex == 0)
                {
                    Console.WriteLine("The Leftest Console.");
                    if (movedPixel > 0)
                    {
                        if (Canvas.GetLeft(currentConsole) > Canvas.GetLeft(tempConsoleList[currentIndex + 1]))
                        {
                            var tempOrder = currentConsole.orderInCanvas;
                            currentConsole.orderInCanvas = tempConsoleList[currentIndex + 1].orderInCanvas;
                            tempConsoleList[currentIndex + 1].orderInCanvas = tempOrder;
                            isChanged = true;
                        }
                    }
                }
                else if (currentIndex == tempConsoleList.Count - 1)
                {
                    Console.WriteLine("The Rightest Console.");
                    if (movedPixel < 0)
                    {
                        if (Canvas.GetLeft(tempConsoleList[currentIndex - 1]) > Canvas.GetLeft(currentConsole))
                        {
                            var tempOrder = currentConsole.orderInCanvas;
                            currentConsole.orderInCanvas = tempConsoleList[currentIndex - 1].orderInCanvas;
                            tempConsoleList[currentIndex - 1].orderInCanvas = tempOrder;
                            isChanged= true;
                        }
                    }
                }
                else
                {
                    Console.WriteLine("The middle Console.");
                    if (Canvas.GetLeft(currentConsole) > Canvas.GetLeft(tempConsoleList[currentIndex + 1]))
                    {
                        var tempOrder = currentConsole.orderInCanvas;
                        currentConsole.orderInCanvas = tempConsoleList[currentIndex + 1].orderInCanvas;
                        tempConsoleList[currentIndex + 1].orderInCanvas = tempOrder;
                        isChanged = true;
                    }
                    else if (Canvas.GetLeft(tempConsoleList[currentIndex - 1]) > Canvas.GetLeft(currentConsole))
                    {
                        var tempOrder = currentConsole.orderInCanvas;
                        currentConsole.orderInCanvas = tempConsoleList[currentIndex - 1].orderInCanvas;
                        tempConsoleList[currentIndex - 1].orderInCanvas = tempOrder;
                        isChanged = true;
                    }
                }

                // For A at 0, B at 320 and C at 640, dragging A right to 350 swaps A and B: the
                // order becomes [B, A, C], B snaps to 0, C stays at 640, and A stays under the
                // pointer.
                if(isChanged)
                {
                    tempConsoleList = tempConsoleList.OrderBy(child => child.orderInCanvas).ToList();
                    for (int i = 0; i < tempConsoleList.Count; i++)
                    {
                        if (tempConsoleList[i] != currentConsole)
                        {
                            Canvas.SetLeft(tempConsoleList[i], i * ControlGap);
                        }
                    }

                    // Each console's instance ID is written into the saved order at its
                    // orderInCanvas; indexes beyond the saved list are skipped.
                    var list = DriverInstance.getInstance().LoadAllOrder();
                    foreach (EndpointConsole child in epConsoleList)
                    {
                        if (child.orderInCanvas < list.Count)
                        {
                            list[child.orderInCanvas] = child.devInfo.instanceID;
                        }
                    }
                    DriverInstance.getInstance().SaveAllOrder(list);
                }
            }
        }

        /// <summary>
        /// Returns the first console with a matching UID, hidden ones included, or null.
        /// </summary>
        public EndpointConsole GetEndpointConsole(Guid audEndptUID)
        {
            return epConsoleList.Find(x => x.devInfo.audEndptUID == audEndptUID);
        }
        #endregion


        #region UI Event
        /// <summary>
        /// Interceptes the app exit operation, replace the action with hide.
        /// Better way is accept the the QUERY_END_SESSION event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Window_Closing is not reached, so both SDKs stay initialized. The window comes back
            // through the tray or a single-instance wake-up.
            this.Hide();
        }

        private void Btn_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_Main_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down and throws InvalidOperationException
            // otherwise, hence the check.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Btn_AddDevice_Click(object sender, RoutedEventArgs e)
        {
            // Each content control opens in a new modal SubWindow through OpenSubWindow.
            OpenSubWindow(new EndpointList());
        }

        private void Btn_Info_Click(object sender, RoutedEventArgs e)
        {
            OpenSubWindow(new Information());
        }

        public void Button_GlobalProfile_Click(object sender, RoutedEventArgs e)
        {
            // Opening the popup raises ProfilePopup_Opened, which refreshes the popup's content.
            ProfilePopup.IsOpen = true;
        }

        private void Button_AutoSwitch_Click(object sender, RoutedEventArgs e)
        {
            OpenSubWindow(new ControlWindow.Content.AutoSwitch.AutoSwitchControl());
        }

        private void ProfilePopup_Opened(object sender, EventArgs e)
        {
            Helpers.LogHelper.Trace();
            // The as-cast skips the refresh when the popup holds some other child.
            var ctrl = ProfilePopup.Child as UserControls.GlobalProfile.ProfilePopupControl;
            if (ctrl != null)
            {
                ctrl.Refresh();
            }
        }

        private void ProfilePopup_Closed(object sender, EventArgs e)
        {
            Helpers.LogHelper.Trace();
        }

        private void Btn_Test_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
