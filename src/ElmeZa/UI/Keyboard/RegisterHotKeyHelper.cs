/*
 * Registers two system-wide hotkeys on a WPF window handle and reacts when they are pressed:
 * Ctrl+Shift+[ and Ctrl+Shift+]. RegisterHotKey binds both ids to the handle and adds HwndHook to
 * that window's message loop. Windows then posts WM_HOTKEY to the window, and HwndHook uses the id
 * in wParam to pick the action. Ctrl+Shift+[ flips the head-tracking enable property through the
 * SDK. Ctrl+Shift+] asks the driver singleton to reset head tracking.
 */
using System;
using ElmeZa.UI.Driver;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace ElmeZa.UI.Keyboard
{
    class RegisterHotKeyHelper
    {
        /// <summary>
        /// Modifier bit flags, OR-ed together for fsModifiers; MOD_CONTROL | MOD_SHIFT gives
        /// 0x0006.
        /// </summary>
        const uint MOD_ALT = 0x0001;
        const uint MOD_CONTROL = 0x0002;
        const uint MOD_SHIFT = 0x0004;
        const uint MOD_WIN = 0x0008;

        /// <summary>
        /// Ids passed to RegisterHotKey and returned in WM_HOTKEY's wParam, so each one must be
        /// distinct on this window.
        /// </summary>
        const int HOTKEY_ID_3DAudio_Enable = 1;
        const int HOTKEY_ID_3DAudio_AutoReset = 2;

        const uint VK_OEM_4 = 0xDB; // [ key
        const uint VK_OEM_6 = 0xDD; // ] key

        /// <summary>
        /// The extern keeps the same name as the public instance method; overload resolution picks
        /// it by its four arguments.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public void RegisterHotKey(IntPtr hWnd)
        {
            RegisterHotKey(hWnd, HOTKEY_ID_3DAudio_Enable, MOD_CONTROL | MOD_SHIFT, VK_OEM_4);
            RegisterHotKey(hWnd, HOTKEY_ID_3DAudio_AutoReset, MOD_CONTROL | MOD_SHIFT, VK_OEM_6);
            
            // FromHwnd gives null for a handle that is not a WPF HwndSource; the hotkeys are still
            // registered, but no hook here sees their messages.
            HwndSource source = HwndSource.FromHwnd(hWnd);
            if (source != null)
            {
                source.AddHook(HwndHook);
            }
        }

        public void UnregisterHotKey(IntPtr hWnd)
        {
            UnregisterHotKey(hWnd, HOTKEY_ID_3DAudio_Enable);
            UnregisterHotKey(hWnd, HOTKEY_ID_3DAudio_AutoReset);
        }

        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 0x0312 is WM_HOTKEY; wParam carries the id given at registration.
            if (msg == 0x0312 && wParam.ToInt32() == HOTKEY_ID_3DAudio_Enable)
            {
                Console.WriteLine("HOTKEY_ID_3DAudio_Enable Pressed.");
                ThreeDAudioEnableHandling();
                // Setting handled marks the message as consumed, so later hooks and the window
                // procedure skip it.
                handled = true;
            }
            if (msg == 0x0312 && wParam.ToInt32() == HOTKEY_ID_3DAudio_AutoReset)
            {
                Console.WriteLine("HOTKEY_ID_3DAudio_AutoReset Pressed.");
                ThreeDAudioAutoResetHandling();
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void ThreeDAudioEnableHandling()
        {
            int result = 0;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.GetProperty(DriverInstance.getInstance().headtrackingDevice.Item1, "HeadTracking_Enable", out result, out err);
            // Toggle: 1 becomes 0 and any other value becomes 1. Because result starts at 0, a
            // read that leaves it untouched turns tracking on.
            int targetValue = result == 1 ? 0 : 1;
            Zalrerel.XearSDK.SetProperty(DriverInstance.getInstance().headtrackingDevice.Item1, "HeadTracking_Enable", targetValue, out err);
        }

        private void ThreeDAudioAutoResetHandling()
        {
            DriverInstance.getInstance().HeadTrackingReset();
        }
    }
}
