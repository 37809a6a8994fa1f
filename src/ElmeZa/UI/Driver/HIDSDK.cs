/*
 * Declares the managed P/Invoke surface of the native CmHIDSDK.dll: error and event enums, value
 * structs with fixed native layouts, callback delegates and the exported functions, all stdcall
 * with wide strings. CmHIDSDKInit writes an opaque SDK handle that every other call except the
 * log-settings pair takes as its first argument, and CmHIDSDKUninit takes it back. Endpoint
 * handles come from CmGetHIDEndpointByIndex after counting endpoints. Property, callback and log
 * values pass as untyped IntPtr, so the caller marshals the matching CmValue struct into unmanaged
 * memory before the call and reads it back afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace ElmeZa.UI.Driver
{
    public static class HIDSDK
    {
        //Common

        public enum CmErr
        {
            CE_OK = 0,
            CE_UnknownError = 1,
            CE_LicensingError = 2,
            CE_Unsupported = 3,
            CE_DeviceNotFound = 4,
            CE_InvalidParameter = 5,
            CE_PropertyGetSetError = 6,
        }

        /// <summary>
        /// Counted in UTF-16 characters. ByValTStr includes the terminating null in SizeConst, so
        /// at most 511 characters survive marshaling.
        /// </summary>
        public const int gStringBufferMaxCount = 512;

        //CmHIDSDK.dll

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CmValueString
        {
            /// <summary>
            /// Inline buffer, not a pointer: 512 wide characters take 1024 bytes inside the struct
            /// because the struct's CharSet is Unicode.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = gStringBufferMaxCount)]
            public string value;

        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CmValueLogSettings
        {
            [MarshalAs(UnmanagedType.I4)]
            public int logType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = gStringBufferMaxCount)]
            public string filePath;

            /// <summary>
            /// Marshaled as a native function pointer. The delegate instance must stay referenced
            /// for as long as native code may invoke it, or the garbage collector can reclaim it.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public fp_LogCallback callback;
            public IntPtr userData;
        };

        /// <summary>
        /// The native wide string is copied into a managed string for the duration of the call.
        /// </summary>
        public delegate void fp_LogCallback([MarshalAs(UnmanagedType.LPWStr)] string log, IntPtr userData);

        /// <summary>
        /// Stored as a plain int in CmValueLogSettings.logType.
        /// </summary>
        public enum CmLogType
        {
            CLT_None = 0,
            CLT_Console = 1,
            CLT_File = 2,
            CLT_Callback = 3
        }

        public enum CmHIDEventID
        {
            CHEID_Unknown = 0,
            CHEID_DeviceRemoval = 1,
            CHEID_DeviceArrival = 2,
            CHEID_DataArrival = 3
        }

        public struct CmValueEventCallbackHIDData
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public fp_NotifyEventHIDData callback;
            public IntPtr userData;
        };

        public struct CmValueEventCallbackHIDRemovalArrival
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public fp_NotifyEventHIDRemovalArrival callback;
            public IntPtr userData;
        };

        /// <summary>
        /// data points at dataSize raw bytes. Copy them out with Marshal.Copy to keep them.
        /// </summary>
        public delegate void fp_NotifyEventHIDData(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr data, int dataSize, IntPtr userData);
        public delegate void fp_NotifyEventHIDRemovalArrival(IntPtr sdkObj, CmHIDEventID eventID, IntPtr userData);

        public const String DLLPath = "CmHIDSDK.dll";

        //Interface

        [DllImport(DLLPath, EntryPoint = "CmHIDSDKInit",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmHIDSDKInit(ref IntPtr sdkObj);

        [DllImport(DLLPath, EntryPoint = "CmHIDSDKUninit",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmHIDSDKUninit(IntPtr sdkObj);

        [DllImport(DLLPath, EntryPoint = "CmRebuildDeviceList",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmRebuildDeviceList(IntPtr sdkObj);

        /// <summary>
        /// The count is written through the ref argument.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmGetHIDEndpointCount",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmGetHIDEndpointCount(IntPtr sdkObj, ref int count);

        [DllImport(DLLPath, EntryPoint = "CmGetHIDEndpointByIndex",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmGetHIDEndpointByIndex(IntPtr sdkObj, int index, ref IntPtr hidEndpointObj);

        /// <summary>
        /// value carries no type information, so the caller chooses which CmValue struct to
        /// allocate (for example Marshal.SizeOf of CmValueINT32) and converts it back with
        /// PtrToStructure.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmGetProperty",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmGetProperty(IntPtr sdkObj, IntPtr hidEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

        /// <summary>
        /// Takes the same untyped value pointer as CmGetProperty, filled by the caller before the
        /// call.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmSetProperty",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmSetProperty(IntPtr sdkObj, IntPtr hidEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

        [DllImport(DLLPath, EntryPoint = "CmGetHIDEndpointEventCallback",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmGetHIDEndpointEventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, IntPtr value);

        [DllImport(DLLPath, EntryPoint = "CmSetHIDEndpointEventCallback",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmSetHIDEndpointEventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, IntPtr value);

        [DllImport(DLLPath, EntryPoint = "CmGetEventCallbackHIDRemovalArrival",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmGetEventCallbackHIDRemovalArrival(IntPtr sdkObj, IntPtr value);

        [DllImport(DLLPath, EntryPoint = "CmSetEventCallbackHIDRemovalArrival",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmSetEventCallbackHIDRemovalArrival(IntPtr sdkObj, IntPtr value);

        /// <summary>
        /// logSettings points at caller-allocated memory laid out as CmValueLogSettings.
        /// </summary>
        [DllImport(DLLPath, EntryPoint = "CmGetLogSettings",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmGetLogSettings(IntPtr logSettings);

        [DllImport(DLLPath, EntryPoint = "CmSetLogSettings",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern CmErr CmSetLogSettings(IntPtr logSettings);

        /// <summary>
        /// Four bytes, a single 32-bit integer.
        /// </summary>
        public struct CmValueINT32
        {
            public int value;
        };

        /// <summary>
        /// Eight bytes: value at offset 0, operation at offset 4.
        /// </summary>
        public struct CmValueOperationINT32
        {
            public int value;

            public int operation;
        };

        /// <summary>
        /// Default alignment pads the pointer. On 64-bit, data sits at offset 8 and the struct is
        /// 16 bytes; on 32-bit it is 8 bytes.
        /// </summary>
        public struct CmValueVariableSizedArrayBYTE
        {
            public int dataSize;
            public IntPtr data;
        };
    }
}
