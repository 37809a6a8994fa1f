using System;
using System.IO;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Settings;
using Xunit;
using Zalrerel;

// The stand-ins keep one state per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElmeZa.UI.Tests
{
    /// <summary>
    /// Starts the program's driver as MainWindow does, over the sample headset beside the test
    /// assembly (or a device file the test names), with per-user state in a fresh folder.
    /// </summary>
    public abstract class DriverFixture : IDisposable
    {
        protected static readonly Guid Render = Guid.Parse("6b3f5d1e-2c4a-4e8b-9f10-1a2b3c4d5e01");
        protected static readonly Guid Capture = Guid.Parse("6b3f5d1e-2c4a-4e8b-9f10-1a2b3c4d5e02");

        protected readonly TestFolder temp = new TestFolder();
        protected DriverInstance driver;

        private static string PathFile => Path.Combine(AppContext.BaseDirectory, "Path.json");

        protected DriverFixture()
        {
            Start();
        }

        /// <summary>
        /// A new run of the program: new SDK sessions and new HID handles, same per-user state.
        /// </summary>
        protected void Start(string deviceFile = null)
        {
            driver?.HIDSDKUninit();
            Environment.SetEnvironmentVariable("CMXEARSDK_DEVICE_FILE", deviceFile);
            new JsonConfigHelper().Save(PathFile, new JsonTempPathConfig() { Path = temp.Path });
            DriverInstance.ResetInstanceForTests();
            driver = DriverInstance.getInstance();
            Assert.True(XearSDK.Initialize(out _));
            Assert.True(driver.HIDSDKInit());
            driver.RebuildAllDeviceList();
        }

        protected int Get(Guid audEndptUID, string name)
        {
            Assert.True(XearSDK.GetProperty(audEndptUID, name, out int value, out _), name);
            return value;
        }

        protected void Set(Guid audEndptUID, string name, int value)
        {
            Assert.True(XearSDK.SetProperty(audEndptUID, name, value, out _), name);
        }

        public void Dispose()
        {
            driver.HIDSDKUninit();
            XearSDK.Deinitialize(out _);
            Environment.SetEnvironmentVariable("CMXEARSDK_DEVICE_FILE", null);
            File.Delete(PathFile);
            DriverInstance.ResetInstanceForTests();
            temp.Dispose();
        }
    }
}
