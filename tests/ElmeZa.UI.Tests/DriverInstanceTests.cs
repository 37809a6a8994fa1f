/*
 * Runs DriverInstance against the sample headset that DriverFixture starts. The tests cover how
 * jacks are matched to HID interfaces, how state is kept across Start, how HID reports and
 * callbacks work, how the LEDs are set, and the refused licence. xUnit makes a new fixture for
 * each test, so each test begins with a fresh driver and an empty per-user folder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using Xunit;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.Tests
{
    public class DriverInstanceTests : DriverFixture
    {
        private JackDeviceInfo Jack(Guid uid) => driver.GetDeviceList().Find(x => x.audEndptUID == uid);

        [Fact]
        public void JacksGetTheHIDInterfacesOfTheirUSBDevice()
        {
            List<HIDDeviceInfo> hids = driver.GetHIDDeviceList();
            // The sample headset has two HID interfaces. The render jack gets the first for
            // control and LEDs, and the second for head tracking.
            Assert.Equal(2, hids.Count);
            JackDeviceInfo render = Jack(Render);
            Assert.Equal(CmDataFlow.CDF_Render, render.dataFlow);
            Assert.Equal(CmJackType.CJT_Headset, render.jackType);
            Assert.Equal(0x0D8C, render.usbVendorID);
            Assert.Contains(CmLicenseCategory.CLC_HeadTracking, render.licenseCategoryList);
            Assert.Equal(hids[0].hidEndpointObj, render.ZalreRelHIDObj);
            Assert.Equal(hids[0].hidEndpointObj, render.ZalreRelLEDObj);
            Assert.Equal(hids[1].hidEndpointObj, render.HeadTrackingHIDObj);
            // The headset has no interface of this kind, so the handle stays zero.
            Assert.Equal(IntPtr.Zero, render.ZalreRel108HIDObj);
            Assert.Equal(new byte[] { 0x02, 0x0F, 0x11 }, driver.GetSupportedList(render.ZalreRelHIDObj));
            Assert.Equal((Render, hids[1].hidEndpointObj), driver.headtrackingDevice);

            // The render jack and the capture jack share the head-tracking interface. An unknown
            // handle gives null, not an empty list.
            Assert.Equal(2, driver.FindJacksByHID(hids[1].hidEndpointObj).Count);
            Assert.Null(driver.FindJacksByHID(IntPtr.Zero));
            Assert.True(driver.IsAnyZalreRelDevice());
        }

        [Fact]
        public void ConsoleOrderAndShowAreKeptForTheNextRun()
        {
            Assert.Empty(driver.LoadAllOrder());
            driver.SaveAllOrder(new List<string> { "B", "A" });
            driver.SaveEndpointShow("A", false);
            driver.SaveEndpointShow("B", true);

            // Start keeps the same temp folder, so the order and show flags saved above are read
            // back.
            Start();

            Assert.Equal(new[] { "B", "A" }, driver.LoadAllOrder());
            Assert.Equal(0, driver.LoadEndpointShow("A"));
            Assert.Equal(1, driver.LoadEndpointShow("B"));
            // Show is 1 or 0 for a saved name, and -1 for a name that was never saved.
            Assert.Equal(-1, driver.LoadEndpointShow("C"));
        }

        [Fact]
        public void ABatteryRequestIsAnsweredThroughTheHIDCallback()
        {
            var received = new List<byte[]>();
            HIDSDK.fp_NotifyEventHIDData callback = (sdk, hid, id, data, size, user) =>
            {
                // Copies each report out of the native buffer into a managed array.
                byte[] report = new byte[size];
                Marshal.Copy(data, report, 0, size);
                received.Add(report);
            };
            driver.RegisterHIDCallBack(new HIDSDK.CmValueEventCallbackHIDData() { callback = callback, userData = (IntPtr)1 });

            Assert.True(driver.RequestBattery(Jack(Render).HeadTrackingHIDObj));
            // A zero handle is refused and sends nothing, so only one report arrives.
            Assert.False(driver.RequestBattery(IntPtr.Zero));

            Assert.Equal(new byte[] { 0x55, 0x65, 80, 2 }, Assert.Single(received));
            // Keeps the delegate reachable until here, so it is not collected while native code
            // still holds it.
            GC.KeepAlive(callback);
        }

        [Fact]
        public void EffectStatusAndLEDCommandsReachTheDevice()
        {
            IntPtr hid = Jack(Render).ZalreRelHIDObj;

            driver.SetHIDStatus(Render, "HeadTracking_Enable", 1);
            // OutputReport holds the last report written to the interface.
            Assert.Equal(new byte[] { 0xED, (byte)HIDEfect.headTracking, 1 }, driver.GetHIDBytes(hid, "OutputReport"));

            // A property the HID interface has no code for is not sent.
            driver.SetHIDStatus(Render, "Enable_RFX_GFX", 0);
            // The report is unchanged, which shows that nothing was sent.
            Assert.Equal(new byte[] { 0xED, (byte)HIDEfect.headTracking, 1 }, driver.GetHIDBytes(hid, "OutputReport"));

            Assert.True(driver.SetLEDColorArray(Jack(Render).ZalreRelLEDObj, 1, 2, 3));
            Assert.Equal(new byte[] { 0x55, 0xA2, 1, 1, 2, 3 }, driver.GetHIDBytes(hid, "OutputReport"));
        }

        [Fact]
        public void DeviceButtonsSwitchTheSDKPropertyAndTheDeviceFollows()
        {
            IntPtr hid = Jack(Render).ZalreRelHIDObj;

            // A button event with the head-tracking code turns that SDK property on.
            driver.OnHID_PropertyChanged(hid, (byte)HIDEfect.headTracking);
            Assert.Equal(1, Get(Render, "HeadTracking_Enable"));

            // Called with no effect code, the event switches Enable_SS_LFX, and the device gets
            // the matching report.
            driver.OnHID_PropertyChanged(hid);
            Assert.Equal(1, Get(Render, "Enable_SS_LFX"));
            Assert.Equal(new byte[] { 0xED, (byte)HIDEfect.virtualSound, 1 }, driver.GetHIDBytes(hid, "OutputReport"));
        }

        [Fact]
        public void LEDSettingsSurviveANewRun()
        {
            IntPtr led = Jack(Render).ZalreRelLEDObj;
            // The three overloads store the enable flag, the colour, and then the mode and speed.
            driver.SaveLED(led, true);
            driver.SaveLED(led, 10, 20, 30);
            driver.SaveLED(led, 2, 70);

            Start();

            bool enable = false;
            byte r = 0, g = 0, b = 0;
            int mode = 0, speed = 0;
            // Loaded through the LED handle of the new run.
            driver.LoadLED(Jack(Render).ZalreRelLEDObj, ref enable, ref r, ref g, ref b, ref mode, ref speed);
            Assert.Equal((true, 10, 20, 30, 2, 70), (enable, (int)r, (int)g, (int)b, mode, speed));
        }

        [Fact]
        public void WithoutAPluginTheLicenceIsRefusedAndTheProgramGoesOn()
        {
            // Clears the plugin cache, so no plugin is found and activation falls back to the SDK,
            // which always refuses.
            PluginLoader.ResetCacheForTests();

            Assert.False(driver.ActivateGUIDLicense());

            // Effect properties can still be set and read without a licence.
            Set(Render, "Enable_RFX_GFX", 1);
            Assert.Equal(1, Get(Render, "Enable_RFX_GFX"));
        }
    }
}
