/*
 * Declares the managed view of the native CmHIDSDK.dll: callback delegates, result and event
 * enums, value structs and StdCall entry points with UTF-16 strings. CmHIDSDKInit fills an SDK
 * handle by reference, and every later call takes that handle. Endpoint handles come from
 * CmGetHIDEndpointCount and CmGetHIDEndpointByIndex. Property, callback and log calls take a raw
 * IntPtr, so the caller must place the matching value struct in unmanaged memory before a Set call
 * and read it back after a Get call. A delegate passed as a function pointer must stay referenced
 * while native code may call it.
 */
using System;
using System.Runtime.InteropServices;

namespace TordaVan.Driver
{
    /// <summary>
    /// HID SDK Wrapper Class.
    /// </summary>
    public static class HIDSDK
    {
        /// <summary>
        /// Callback for log.
        /// </summary>
        /// <param name="log">The content of log</param>
        /// <param name="userData">The user-specified data</param>
        public delegate void fp_LogCallback([MarshalAs(UnmanagedType.LPWStr)] string log, IntPtr userData);

        /// <summary>
        /// Callback for receiving HID data.
        /// </summary>
        /// <param name="sdkObj">The SDK object</param>
        /// <param name="hidEndpointObj">The HID endpoint object</param>
        /// <param name="eventID">The event ID</param>
        /// <param name="data">The byte array of payload</param>
        /// <param name="dataSize">The number of bytes in payload</param>
        /// <param name="userData">The user-specified data</param>
        public delegate void fp_NotifyEventHIDData(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr data, int dataSize, IntPtr userData);

        /// <summary>
        /// Callback for removal/arrival of compatible HID devices
        /// </summary>
        /// <param name="sdkObj">The SDK object</param>
        /// <param name="eventID">The event ID</param>
        /// <param name="userData">The user-specified data</param>
        public delegate void fp_NotifyEventHIDRemovalArrival(IntPtr sdkObj, CmHIDEventID eventID, IntPtr userData);

        /// <summary>
        /// Describes a potential cause of failure if error happens.
        /// </summary>
        public enum CmErr
        {
            /// <summary>
            /// No error occurred. Most operations return CE_OK in normal circumstance.
            /// </summary>
            CE_OK = 0,
            /// <summary>
            /// Unknown error occurred.
            /// </summary>
            CE_UnknownError = 1,
            /// <summary>
            /// Reserved.
            /// </summary>
            CE_LicensingError = 2,
            /// <summary>
            /// The called operation is not supported.
            /// </summary>
            CE_Unsupported = 3,
            /// <summary>
            /// Device is removed.
            /// </summary>
            CE_DeviceNotFound = 4,
            /// <summary>
            /// An invalid parameter passed in function.
            /// </summary>
            CE_InvalidParameter = 5,
            /// <summary>
            /// Failed to get or set property.
            /// </summary>
            CE_PropertyGetSetError = 6
        }

        /// <summary>
        /// Describes types of event ID
        /// </summary>
        public enum CmHIDEventID
        {
            /// <summary>
            /// Reserved.
            /// </summary>
            CHEID_Unknown = 0,
            /// <summary>
            /// Device is removed.
            /// </summary>
            CHEID_DeviceRemoval = 1,
            /// <summary>
            /// Device is arrived.
            /// </summary>
            CHEID_DeviceArrival = 2,
            /// <summary>
            /// Received data from a specified HID endpoint object
            /// </summary>
            CHEID_DataArrival = 3
        }

        /// <summary>
        /// Describes types of log.
        /// </summary>
        public enum CmLogType
        {
            /// <summary>
            /// Disables the outpu of log.
            /// </summary>
            CLT_None = 0,
            /// <summary>
            /// Output log to console.
            /// </summary>
            CLT_Console = 1,
            /// <summary>
            /// Output log to a specified file.
            /// </summary>
            CLT_File = 2,
            /// <summary>
            /// Output log by invoking user-defined callback (CmValueLogSettings.callback)
            /// </summary>
            CLT_Callback = 3
        }

        /// <summary>
        /// Used as an arguement of CmSetEventCallbackHIDData or CmGetEventCallbackHIDData.
        /// If you made a mistake when passing this structure, the CmErr could be a bad value of CE_InvalidParameter.
        /// The "userData" could be used to pass parameters to your callback (CmValueEventCallbackHIDData.callback)
        /// via arguements.
        /// </summary>
        public struct CmValueEventCallbackHIDData
        {
            /// <summary>
            /// Adds a reference to your callback by setting it.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public fp_NotifyEventHIDData callback;
            /// <summary>
            /// The pointer which points to the user-specified data, which could be passed to your callback function
            /// by arguments.
            /// </summary>
            public IntPtr userData;
        }

        /// <summary>
        /// Used as an arguement of CmSetEventCallbackHIDRemovalArrival or CmGetEventCallbackHIDRemovalArrival.
        /// If you made a mistake when passing this structure, the CmErr could be a bad value of CE_InvalidParameter.
        /// The "userData" could be used to pass parameters to your callback (CmValueEventCallbackHIDRemovalArrival.callback)
        /// via arguements.
        /// </summary>
        public struct CmValueEventCallbackHIDRemovalArrival
        {
            /// <summary>
            /// Adds a reference to your callback by setting it.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public fp_NotifyEventHIDRemovalArrival callback;
            /// <summary>
            /// The pointer which points to the user-specified data, which could be passed to your callback function
            /// by arguments.
            /// </summary>
            public IntPtr userData;
        }

        /// <summary>
        /// Used as an arguement of CmSetProperty or CmGetProperty if property is single-sized integer.
        /// If you made a mistake when passing this structure, the CmErr could be a bad value of CE_InvalidParameter.
        /// </summary>
        public struct CmValueINT32 { public int value; }

        /// <summary>
        /// Used as an arguement of CmSetLogSettings or CmGetLogSettings. 
        /// If you made a mistake when passing this structure, the CmErr could be a bad value of CE_InvalidParameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CmValueLogSettings
        {
            /// <summary>
            /// The destination for outputing log. Please refer to CmLogType.
            /// </summary>
            public int logType; // CmLogType

            /// <summary>
            /// The path of log file. This value is mandatory if the type of destination is CLT_File (CmValueLogSettings.logType).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = gStringBufferMaxCount)]
            public string filePath;

            /// <summary>
            /// The function that will be invoked for outputing log. This value is mandatory if
            /// the type of destination is CLT_Callback (CmValueLogSettings.logType). Please refer to fp_LogCallback.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public fp_LogCallback callback;

            /// <summary>
            /// The pointer which points to the user-specified data, which could be passed to your callback function
            /// by arguments.
            /// </summary>
            public IntPtr userData;
        }

        /// <summary>
        /// Used as an arguement of CmSetProperty or CmGetProperty if property is a variable-sized byte array.
        /// If you made a mistake when passing this structure, the CmErr could be a bad value of CE_InvalidParameter.
        /// </summary>
        public struct CmValueVariableSizedArrayBYTE
        {
            /// <summary>
            /// The number of bytes in byte array.
            /// </summary>
            public int dataSize;

            /// <summary>
            /// The array of byte.
            /// </summary>
            public IntPtr data;
        }

        /// <summary>
        /// Used as an arguement of CmSetProperty or CmGetProperty if property is string.
        /// If you made a mistake when passing this structure, the CmErr could be a bad value of CE_InvalidParameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CmValueString
        {
            /// <summary>
            /// The null-terminated data of string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = gStringBufferMaxCount)]
            public string value;
        }
        /// <summary>
        /// Used as an arguement of CmSetProperty or CmGetProperty if property is integer with operation.
        /// If you made a mistake when passing this structure, the CmErr could be a bad value of CE_InvalidParameter.
        /// </summary>
        public struct CmValueOperationINT32
        {
            /// <summary>
            /// The integer is interpreted for a specified operation.
            /// </summary>
            public int value;
            /// <summary>
            /// An operation ID.
            /// </summary>
            public int operation;
        }

        /// <summary>
        /// This is the length, in UTF-16 characters, of the inline string buffers in
        /// CmValueLogSettings.filePath and CmValueString.value. With CharSet.Unicode each buffer
        /// takes 1024 bytes inside the struct, so this constant sets the struct size the native
        /// side receives.
        /// </summary>
        public const int gStringBufferMaxCount = 512;

        /// <summary>
        /// The name of DLL consumed by HID SDK.
        /// </summary>
        public const string DLLPath = "CmHIDSDK.dll";

        /// <summary>
        /// Initializes the environment for using HID SDK. This SDK can keep men from managing USB endpoints
        /// and compatible USB HID devices.
        /// </summary>
        /// <param name="sdkObj">This parameter points to a pointer value whose value will be set to
        /// a valid SDK Object.</param>
        /// <returns>
        /// Please refer to the description of CmErr.
        /// </returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmHIDSDKInit(ref IntPtr sdkObj);
        /// <summary>
        /// Uninitializes this SDK. It may fail if you haven't deleted all HID endpoint objects.
        /// </summary>
        /// <param name="sdkObj">The value got from CmHIDSDKInit.</param>
        /// <returns>
        /// Please refer to the description of CmErr.
        /// </returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmHIDSDKUninit(IntPtr sdkObj);
        /// <summary>
        /// It will discard all unopened compatible HID device objects.
        /// </summary>
        /// <param name="sdkObj">An SDK object.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmRebuildDeviceList(IntPtr sdkObj);
        /// <summary>
        /// You can get the number of opened compatible HID devices which can
        /// be accessed by calling CmGetHIDEndpointByIndex if success.
        /// </summary>
        /// <param name="sdkObj">An SDK object.</param>
        /// <param name="count">The count of opened compatible HID devices.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmGetHIDEndpointCount(IntPtr sdkObj, ref int count);
        /// <summary>
        /// You can get a HID endpoint object of a opened compatible HID device which can
        /// be accessed by calling CmGetHIDEndpointByIndex if success.
        /// </summary>
        /// <param name="sdkObj">An SDK object.</param>
        /// <param name="index">The index of opened compatible HID device.</param>
        /// <param name="hidEndpointObj">A HID endpoint object.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmGetHIDEndpointByIndex(IntPtr sdkObj, int index, ref IntPtr hidEndpointObj);

        /// <summary>
        /// Getting a property of a HID endpoint object. Properties could be name, VID, PID, or other things like
        /// bus number. Please see document for more detail.
        /// </summary>
        /// <param name="sdkObj">An SDK object.</param>
        /// <param name="hidEndpointObj">An HID endpoint object.</param>
        /// <param name="property">A property key. Available keys are "VID", "PID", "Name"</param>
        /// <param name="value">A pointer associated with a value got from this system.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmGetProperty(IntPtr sdkObj, IntPtr hidEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

        /// <summary>
        /// Setting a property of a HID endpoint object.
        /// </summary>
        /// <param name="sdkObj">An SDK object.</param>
        /// <param name="hidEndpointObj">An HID endpoint object.</param>
        /// <param name="property">A property key.</param>
        /// <param name="value">A pointer to value.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmSetProperty(IntPtr sdkObj, IntPtr hidEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

        /// <summary>
        /// To get an HID event callback function. The callback will be triggered when a HID event (specifically,
        /// packet receiving) occurs.
        /// Note: The SDK only processes HID event at 20ms interval. If 3 packets are received within a 20ms
        /// interval, only one callback is triggered. If 6 packets are received, two callbacks are triggered, etc.
        /// If special treatment is needed for every packet received, pass a buffer recording number of packets to
        /// callback userData, and increase the counter in this callback. This way you can ensure no packet is missed.
        /// </summary>
        /// <param name="sdkObj">An SDK object.</param>
        /// <param name="hidEndpointObj">An HID endpoint object.</param>
        /// <param name="value">A poniter to CmValueEventCallbackHIDData.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmGetHIDEndpointEventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, IntPtr value);

        /// <summary>
        /// To set an HID event callback function. The callback will be triggered when a HID event (specifically,
        /// packet receiving) occurs.
        /// Note: The SDK only processes HID event at 20ms interval. If 3 packets are received within a 20ms
        /// interval, only one callback is triggered. If 6 packets are received, two callbacks are triggered, etc.
        /// If special treatment is needed for every packet received, pass a buffer recording number of packets to
        /// callback userData, and increase the counter in this callback. This way you can ensure no packet is missed.
        /// </summary>
        /// <param name="sdkObj">An SDK object.</param>
        /// <param name="hidEndpointObj">An HID endpoint object.</param>
        /// <param name="value">A pointer to CmValueEventCallbackHIDData.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmSetHIDEndpointEventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, IntPtr value);

        /// <summary>
        /// To get the callback of removal or arrival of compatible HID devices.
        /// </summary>
        /// <param name="sdkObj">The SDK object got by CmHIDSDKInit(In)</param>
        /// <param name="value">[Out] The data of CmValueEventCallbackHIDRemovalArrival.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmGetEventCallbackHIDRemovalArrival(IntPtr sdkObj, IntPtr value);

        /// <summary>
        /// To set the callback of removal or arrival of compatible HID devices.
        /// </summary>
        /// <param name="sdkObj">The SDK object got by CmHIDSDKInit(In)</param>
        /// <param name="value">[In] The data of CmValueEventCallbackHIDRemovalArrival.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmSetEventCallbackHIDRemovalArrival(IntPtr sdkObj, IntPtr value);

        /// <summary>
        /// Getting the configurations of outputing log.
        /// </summary>
        /// <param name="logSettings">[Out] Configurations of outputing log.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmGetLogSettings(IntPtr logSettings);
        /// <summary>
        /// Setting the configurations of outputing log. The log is a string consists of DateTime, tag and
        /// primary text.
        /// </summary>
        /// <param name="logSettings">[In] Configurations of outputing log.</param>
        /// <returns></returns>
        [DllImport(DLLPath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern CmErr CmSetLogSettings(IntPtr logSettings);
    }
}
