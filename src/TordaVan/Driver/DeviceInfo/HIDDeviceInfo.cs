/*
 * Describes one HID interface of a USB device: its IDs, report byte lengths, a native endpoint
 * handle and flags for which HID feature sets it supports. The constructor only sets defaults;
 * nothing in this class fills or validates the fields.
 */
using System;

namespace TordaVan.Driver.DeviceInfo
{
    public class HIDDeviceInfo
    {
        public Int32        vendorID;
        public Int32        productID;
        public String       usbDeviceInstanceID;
        public Int32        revisionNumber;
        public Int32        inputReportByteLength;
        public Int32        outputReportByteLength;
        public Int32        featureReportByteLength;
        public IntPtr       hidEndpointObj;

        public Boolean      isSupportCM108DHID;
        public Boolean      isSupportXearHID;
        public Boolean      isSupportXearLED;
        public Boolean      isSupportHeadTrackingHID;
        /// <summary>
        /// Starts as a zero-length array rather than null, so Length and foreach work before any
        /// effect list is filled in.
        /// </summary>
        public Byte[]       supportedHIDEffect;

        public HIDDeviceInfo()
        {
            vendorID                = 0;
            productID               = 0;
            usbDeviceInstanceID     = String.Empty;
            revisionNumber          = 0;
            inputReportByteLength   = 0;
            outputReportByteLength  = 0;
            featureReportByteLength = 0;
            hidEndpointObj          = IntPtr.Zero;

            isSupportXearHID        = false;
            isSupportXearLED        = false;
            isSupportHeadTrackingHID= false;
            isSupportCM108DHID      = false;
            supportedHIDEffect      = new Byte[0];
        }

    }
}
