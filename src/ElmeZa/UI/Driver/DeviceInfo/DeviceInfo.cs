/*
 * Holds plain descriptions of an audio jack endpoint and of a HID endpoint as public mutable
 * fields, with no behavior of their own. Each constructor gives every field a non-null starting
 * value (empty strings, zero numbers, Unknown enum members, IntPtr.Zero handles and empty
 * collections), so readers can check for "not filled in" without null tests. ConfigManager builds
 * per-device effect status file names from a JackDeviceInfo's vendor ID, product ID and jack type.
 */
using System;
using System.Collections.Generic;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.Driver.DeviceInfo
{
    public class JackDeviceInfo
    {
        public Guid audEndptUID;
        public string displayName;
        public string controllerDisplayName;
        public CmDataFlow dataFlow;
        public CmJackType jackType;
        public string endpointID;
        public string instanceID;
        /// <summary>
        /// With usbProductID and jackType this forms the effect status file name, written as four
        /// hex digits: vendor 10 and product 255 give EffectStatus_0x000A_0x00FF_ followed by the
        /// jack type.
        /// </summary>
        public int usbVendorID;
        public int usbProductID;
        public string usbDeviceInstanceID;
        public string driverVersion;
        public string usbRevisionNumber;
        public int channelCount;
        public string string50;
        public List<CmLicenseCategory> licenseCategoryList;
        /// <summary>
        /// Each handle field starts as IntPtr.Zero, which marks that no handle has been set.
        /// </summary>
        public IntPtr ZalreRelHIDObj;
        public IntPtr ZalreRel108HIDObj;
        public IntPtr ZalreRelLEDObj;
        public IntPtr HeadTrackingHIDObj;


        public JackDeviceInfo()
        {
            audEndptUID = Guid.Empty;
            displayName = string.Empty;
            controllerDisplayName = string.Empty;
            dataFlow = CmDataFlow.CDF_Unknown;
            jackType = CmJackType.CJT_Unknown;
            endpointID = string.Empty;
            instanceID = string.Empty;
            usbVendorID = 0;
            usbProductID = 0;
            usbDeviceInstanceID = string.Empty;
            driverVersion = string.Empty;
            usbRevisionNumber = string.Empty;
            channelCount = 0;
            string50 = string.Empty;
            licenseCategoryList = new List<CmLicenseCategory>();
            ZalreRelHIDObj = IntPtr.Zero;
            ZalreRel108HIDObj = IntPtr.Zero;
            ZalreRelLEDObj = IntPtr.Zero;
            HeadTrackingHIDObj = IntPtr.Zero;
        }
    }

    public class HIDDeviceInfo
    {
        public int vendorID;
        public int productID;
        public string usbDeviceInstanceID;
        public int revisionNumber;
        public int inputReportByteLength;
        public int outputReportByteLength;
        public int featureReportByteLength;
        public IntPtr hidEndpointObj;
        public bool isSupportCM108HID;
        public bool isSupportXearHID;
        public bool isSupportXearLED;
        public bool isSupportHeadTrackingHID;
        public byte[] supportedHIDEffect;

        public HIDDeviceInfo()
        {
            vendorID = 0;
            productID = 0;
            usbDeviceInstanceID = string.Empty;
            revisionNumber = 0;
            inputReportByteLength = 0;
            outputReportByteLength = 0;
            featureReportByteLength = 0;
            hidEndpointObj = IntPtr.Zero;
            isSupportXearHID = false;
            isSupportXearLED = false;
            isSupportHeadTrackingHID = false;
            isSupportCM108HID = false;
            // An empty array rather than null, so Length checks and loops work before any effects
            // are filled in.
            supportedHIDEffect = new byte[0];
        }
    }
}
