/*
 * Holds what is known about one audio endpoint as plain public fields. The effect window reads
 * three of them: audEndptUID binds each effect control, dataFlow chooses between playback and
 * capture controls, and licenseCategoryList decides which effects and whether the head-tracking
 * title cover appear.
 */
using static Zalrerel.XearSDK;
using System;
using System.Collections.Generic;

namespace TordaVan.Driver.DeviceInfo
{
    public class JackDeviceInfo
    {
        public Guid                         audEndptUID;
        public String                       displayName;
        public String                       controllerDisplayName;
        public CmDataFlow                   dataFlow;
        public CmJackType                   jackType;
        public String                       endpointID;
        public String                       instanceID;
        public Int32                        usbVendorID;
        public Int32                        usbProductID;
        public String                       usbDeviceInstanceID;
        public String                       driverVersion;
        public String                       usbRevisionNumber;
        public Int32                        channelCount;
        public String                       string50;

        /// <summary>
        /// Starts empty rather than null, so Contains checks in the UI work even for a device with
        /// no licensed effects.
        /// </summary>
        public List<CmLicenseCategory>      licenseCategoryList;

        /// <summary>
        /// These native handles start at IntPtr.Zero; this class never opens or releases them.
        /// </summary>
        public IntPtr                       CMediaHIDObj;
        public IntPtr                       CMedia108DHIDObj;
        public IntPtr                       CMediaLEDObj;
        public IntPtr                       HeadTrackingHIDObj;

        /// <summary>
        /// Gives every field a non-null default: strings are empty, numbers are zero, and dataFlow
        /// and jackType get their Unknown members. A dataFlow left at CDF_Unknown takes the capture
        /// branch in EffectControl, because only CDF_Render selects playback controls.
        /// </summary>
        public JackDeviceInfo()
        {
            audEndptUID         = Guid.Empty;   
            displayName         = String.Empty;
            controllerDisplayName= String.Empty;
            dataFlow            = CmDataFlow.CDF_Unknown;
            jackType            = CmJackType.CJT_Unknown;
            endpointID          = String.Empty;
            instanceID          = String.Empty;
            usbVendorID         = 0;
            usbProductID        = 0;
            usbDeviceInstanceID = String.Empty;
            driverVersion       = String.Empty;
            usbRevisionNumber   = String.Empty;
            channelCount        = 0;
            string50            = String.Empty;

            licenseCategoryList = new List<CmLicenseCategory>();

            CMediaHIDObj        = IntPtr.Zero;
            CMedia108DHIDObj    = IntPtr.Zero;
            CMediaLEDObj        = IntPtr.Zero;
            HeadTrackingHIDObj  = IntPtr.Zero;
        }
    }
}
