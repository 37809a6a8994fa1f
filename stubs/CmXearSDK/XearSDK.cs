/*
 * Stand-in for the device's audio SDK (CmXearSDK.dll): it reaches no audio hardware. Its
 * endpoints and their property values come from a JSON device file, named by the environment
 * variable CMXEARSDK_DEVICE_FILE or else Devices.json beside this assembly, and are kept in memory
 * per endpoint. SetProperty raises the SDK's events through the callback given to
 * SetEventSettings, with the same native payloads ToCSWrappedArray unwraps; on Windows a change
 * of the foreground application raises CCT_Foreground. Licence activation always refuses.
 *
 * While a callback is set, the device file is read again whenever it changes: editing it while
 * the program runs plugs and unplugs devices and starts and stops sessions. An endpoint taken out
 * of the file raises CCT_DeviceState with CDS_NotPresent, a new one CDS_Active; an endpoint still
 * listed keeps the values set in memory, but takes the file's SessionInstanceID and
 * SessionProcessDescription and raises CCT_AudioSession when they differ. A file that does not
 * parse changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Zalrerel
{
    public static class XearSDK
    {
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

        public enum CmDataFlow { CDF_Unknown, CDF_Render, CDF_Capture }

        public enum CmJackType
        {
            CJT_Unknown, CJT_Speaker, CJT_SpeakerQuarter, CJT_DesktopSpeaker, CJT_EchoSuppressingSpeakerphone,
            CJT_SpeakerPhone, CJT_Headphone, CJT_FrontHeadphone, CJT_Headset, CJT_CommunicationSpeaker,
            CJT_Microphone, CJT_DesktopMicrophone, CJT_FrontMic, CJT_MicrophoneArray, CJT_SPDIF, CJT_Line,
            CJT_AUX, CJT_SPDIFInRCA, CJT_HDMI, CJT_CDPlayer, CJT_StereoMix,
        }

        public enum CmLicenseCategory
        {
            CLC_Unknown, CLC_AIMagicVoice, CLC_AINoiseReduction, CLC_Compressor, CLC_EnvironmentEffects,
            CLC_Equalizer10Bands, CLC_HeadTracking, CLC_LDR, CLC_NoiseGate, CLC_NoiseReduction,
            CLC_SpeakerShifter, CLC_SurroundMax, CLC_XearAudioBrilliant, CLC_XearDynamicBass,
            CLC_XearSingFX_Echo, CLC_XearSingFX_KeyShifting, CLC_XearSingFX_MagicVoice,
            CLC_XearSingFX_VocalFading, CLC_XearSmartVolume, CLC_XearSurroundHeadphone, CLC_XearVoiceClarity,
        }

        public enum CmDefaultRole { CDR_Multimedia, CDR_Communication }

        public enum CmCallbackType
        {
            CCT_Unknown, CCT_SystemDynamicLighting, CCT_DeviceState, CCT_DefaultDevice, CCT_DefaultFormat,
            CCT_DeviceVolume, CCT_EffectValue, CCT_AudioSession, CCT_Foreground,
        }

        public enum CmDataType { CDT_Unknown, CDT_Int32, CDT_String, CDT_ProcessInfo }

        public enum CmDeviceState { CDS_Active = 1, CDS_Disabled = 2, CDS_NotPresent = 4, CDS_Unplugged = 8 }

        public enum CmVigilanceMode { CVT_Unknown = 0, CVT_Omni = 1, CVT_Rear = 2 }

        public struct VigilanceMode
        {
            public bool Enable;
            public CmVigilanceMode Mode;
        }

        public struct AudioFormat
        {
            public int Channels;
            public int BitDepth;
            public int SampleRate;
        }

        /// <summary>
        /// Channel -1 is the master volume.
        /// </summary>
        public struct ChannelVolume
        {
            public int Channel;
            public float Volume;
        }

        public struct ProcessInfo
        {
            public string FilePath;
        }

        public delegate void CmFuncPtrCallback(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat);

        public struct EventSettings
        {
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        private static readonly object sync = new object();
        /// <summary>
        /// Null until Initialize; each endpoint is the JSON object of the device file, keyed by
        /// its AudioEndpointUID, in file order.
        /// </summary>
        private static OrderedDictionary<Guid, JsonObject> endpoints;
        private static EventSettings eventSettings;
        private static Timer foregroundTimer;
        private static string foregroundPath;
        private static string deviceFile;
        private static DateTime deviceFileTime;
        private static Timer deviceFileTimer;
        private static readonly string[] sessionProperties = { "SessionInstanceID", "SessionProcessDescription" };

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        public static bool Initialize(out CmErr err)
        {
            string file = Environment.GetEnvironmentVariable("CMXEARSDK_DEVICE_FILE");
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(Path.GetDirectoryName(typeof(XearSDK).Assembly.Location), "Devices.json");
            }

            DateTime time = File.GetLastWriteTimeUtc(file);
            if (!ReadDeviceFile(file, out OrderedDictionary<Guid, JsonObject> list))
            {
                err = CmErr.CE_InvalidParameter;
                return false;
            }

            lock (sync)
            {
                endpoints = list;
                deviceFile = file;
                deviceFileTime = time;
            }
            err = CmErr.CE_OK;
            return true;
        }

        public static bool Deinitialize(out CmErr err)
        {
            lock (sync)
            {
                endpoints = null;
                eventSettings = default(EventSettings);
                foregroundTimer?.Dispose();
                foregroundTimer = null;
                deviceFileTimer?.Dispose();
                deviceFileTimer = null;
            }
            err = CmErr.CE_OK;
            return true;
        }

        /// <summary>
        /// A missing file lists no endpoints.
        /// </summary>
        private static bool ReadDeviceFile(string file, out OrderedDictionary<Guid, JsonObject> list)
        {
            list = new OrderedDictionary<Guid, JsonObject>();
            try
            {
                if (File.Exists(file))
                {
                    foreach (JsonNode ep in JsonNode.Parse(File.ReadAllText(file))["Endpoints"].AsArray())
                    {
                        list[Guid.Parse((string)ep["AudioEndpointUID"])] = ep.AsObject();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool SetEventSettings(EventSettings settings, out CmErr err)
        {
            lock (sync)
            {
                eventSettings = settings;
                foregroundTimer?.Dispose();
                foregroundTimer = settings.Callback != null && OperatingSystem.IsWindows() ? new Timer(WatchForeground, null, 0, 500) : null;
                deviceFileTimer?.Dispose();
                deviceFileTimer = settings.Callback != null && endpoints != null ? new Timer(WatchDeviceFile, null, 500, 500) : null;
            }
            err = CmErr.CE_OK;
            return true;
        }

        /// <summary>
        /// Raises CCT_Foreground with the executable path when another application comes to the
        /// foreground.
        /// </summary>
        private static void WatchForeground(object state)
        {
            string path;
            try
            {
                GetWindowThreadProcessId(GetForegroundWindow(), out uint processId);
                path = Process.GetProcessById((int)processId).MainModule.FileName;
            }
            catch (Exception)
            {
                return;
            }
            if (path != foregroundPath)
            {
                foregroundPath = path;
                Raise(CmCallbackType.CCT_Foreground, Guid.Empty, CmDataType.CDT_ProcessInfo, new[] { path });
            }
        }

        /// <summary>
        /// Reads the device file again when its write time changes, and raises the device state of
        /// each endpoint added or removed and the sessions of each endpoint whose sessions changed.
        /// </summary>
        private static void WatchDeviceFile(object state)
        {
            var states = new List<(Guid, CmDeviceState)>();
            var sessions = new List<Guid>();
            lock (sync)
            {
                if (endpoints == null) return;
                DateTime time = File.GetLastWriteTimeUtc(deviceFile);
                if (time == deviceFileTime) return;
                deviceFileTime = time;
                if (!ReadDeviceFile(deviceFile, out OrderedDictionary<Guid, JsonObject> list)) return;

                foreach (Guid removed in endpoints.Keys.Where(uid => !list.ContainsKey(uid)))
                {
                    states.Add((removed, CmDeviceState.CDS_NotPresent));
                }
                foreach (KeyValuePair<Guid, JsonObject> ep in list.ToList())
                {
                    if (!endpoints.TryGetValue(ep.Key, out JsonObject kept))
                    {
                        states.Add((ep.Key, CmDeviceState.CDS_Active));
                        continue;
                    }
                    bool sessionsChanged = false;
                    foreach (string name in sessionProperties.Where(name => !JsonNode.DeepEquals(kept[name], ep.Value[name])))
                    {
                        kept.Remove(name);
                        if (ep.Value[name] != null) kept[name] = ep.Value[name].DeepClone();
                        sessionsChanged = true;
                    }
                    if (sessionsChanged) sessions.Add(ep.Key);
                    list[ep.Key] = kept;
                }
                endpoints = list;
            }

            // Raised after the lock is released, as in Write.
            foreach ((Guid uid, CmDeviceState deviceState) in states)
            {
                Raise(uid, deviceState);
            }
            foreach (Guid uid in sessions)
            {
                Raise(CmCallbackType.CCT_AudioSession, uid, CmDataType.CDT_String, new string[0]);
            }
        }

        /// <summary>
        /// The audio endpoints of the devices, in the order the system lists them.
        /// </summary>
        public static bool GetAudioEndpoints(out Guid[] audEndptUIDs, out CmErr err)
        {
            lock (sync)
            {
                audEndptUIDs = endpoints?.Keys.ToArray() ?? new Guid[0];
                err = endpoints == null ? CmErr.CE_UnknownError : CmErr.CE_OK;
                return endpoints != null;
            }
        }

        /// <summary>
        /// The stand-in holds no licence for any key.
        /// </summary>
        public static bool ActivateLicense(Guid licenseGUID, out CmErr err)
        {
            err = CmErr.CE_LicensingError;
            return false;
        }

        public static bool GetProperty(Guid audEndptUID, string name, out int value, out CmErr err)
        {
            return Read(audEndptUID, name, node => node.GetValueKind() == JsonValueKind.String ? EnumValue((string)node) : (int)node, out value, out err);
        }

        public static bool GetProperty(Guid audEndptUID, string name, out string value, out CmErr err)
        {
            return Read(audEndptUID, name, node => (string)node, out value, out err);
        }

        public static bool GetProperty(Guid audEndptUID, string name, out string[] value, out CmErr err)
        {
            return Read(audEndptUID, name, node => node.AsArray().Select(x => (string)x).ToArray(), out value, out err);
        }

        /// <summary>
        /// One value per key, for a property held as an object, such as the description of each
        /// session ID.
        /// </summary>
        public static bool GetProperty(Guid audEndptUID, string name, out string[] value, out CmErr err, string[] keys)
        {
            return Read(audEndptUID, name, node => keys.Select(k => (string)node.AsObject()[k] ?? string.Empty).ToArray(), out value, out err);
        }

        /// <summary>
        /// Per-channel values are kept master first, so channel c is element c + 1.
        /// </summary>
        public static bool GetProperty(Guid audEndptUID, string name, out float[] value, out CmErr err, int[] channels)
        {
            // The dB level follows the scalar volume: 20 log10, floored at -96 dB.
            Func<float, float> convert = name == "VolumeLevel" ? s => (float)Math.Max(-96.0, 20 * Math.Log10(s)) : s => s;
            string stored = name == "VolumeLevel" ? "VolumeLevelScalar" : name;
            return Read(audEndptUID, stored, node => channels.Select(c => convert((float)node.AsArray()[c + 1])).ToArray(), out value, out err);
        }

        /// <summary>
        /// 1 for each role the endpoint is the default device of.
        /// </summary>
        public static bool GetProperty(Guid audEndptUID, string name, out int[] value, out CmErr err, CmDefaultRole[] roles)
        {
            return Read(audEndptUID, name, node => roles.Select(r => node.AsArray().Any(x => (string)x == r.ToString()) ? 1 : 0).ToArray(), out value, out err);
        }

        /// <summary>
        /// 1 when the format is in the endpoint's list under this property name.
        /// </summary>
        public static bool GetProperty(Guid audEndptUID, string name, out int[] value, out CmErr err, AudioFormat format)
        {
            return Read(audEndptUID, name, node => new[] { node.AsArray().Any(x => ToFormat(x).Equals(format)) ? 1 : 0 }, out value, out err);
        }

        public static bool GetProperty(Guid audEndptUID, string name, out AudioFormat value, out CmErr err)
        {
            return Read(audEndptUID, name, ToFormat, out value, out err);
        }

        public static bool GetProperty(Guid audEndptUID, string name, out CmLicenseCategory[] value, out CmErr err)
        {
            return Read(audEndptUID, name, node => node.AsArray().Select(x => Enum.Parse<CmLicenseCategory>((string)x)).ToArray(), out value, out err);
        }

        public static bool GetProperty(Guid audEndptUID, string name, out VigilanceMode value, out CmErr err)
        {
            return Read(audEndptUID, name, node => new VigilanceMode { Enable = (bool)node["Enable"], Mode = Enum.Parse<CmVigilanceMode>((string)node["Mode"]) }, out value, out err);
        }

        public static bool SetProperty(Guid audEndptUID, string name, int value, out CmErr err)
        {
            return Write(audEndptUID, name, (ep, old) =>
            {
                if (old.GetValueKind() != JsonValueKind.Number) throw new InvalidOperationException();
                ep[name] = value;
            }, out err);
        }

        public static bool SetProperty(Guid audEndptUID, string name, ChannelVolume value, out CmErr err)
        {
            return Write(audEndptUID, name, (ep, old) => old.AsArray()[value.Channel + 1] = value.Volume, out err);
        }

        /// <summary>
        /// Makes the endpoint the default of the role for its data flow, taking the role from the
        /// endpoint that held it.
        /// </summary>
        public static bool SetProperty(Guid audEndptUID, string name, CmDefaultRole value, out CmErr err)
        {
            return Write(audEndptUID, name, (ep, old) =>
            {
                foreach (JsonObject other in endpoints.Values.Where(x => (string)x["DataFlow"] == (string)ep["DataFlow"] && x[name] is JsonArray))
                {
                    JsonArray roles = other[name].AsArray();
                    foreach (JsonNode role in roles.Where(x => (string)x == value.ToString()).ToList())
                    {
                        roles.Remove(role);
                    }
                }
                old.AsArray().Add(value.ToString());
            }, out err);
        }

        /// <summary>
        /// Only a format the endpoint lists under IsFormatSupported is taken.
        /// </summary>
        public static bool SetProperty(Guid audEndptUID, string name, AudioFormat value, out CmErr err)
        {
            return Write(audEndptUID, name, (ep, old) =>
            {
                if (!ep["IsFormatSupported"].AsArray().Any(x => ToFormat(x).Equals(value))) throw new InvalidOperationException();
                ep[name] = new JsonObject { ["Channels"] = value.Channels, ["BitDepth"] = value.BitDepth, ["SampleRate"] = value.SampleRate };
            }, out err);
        }

        public static bool SetProperty(Guid audEndptUID, string name, VigilanceMode value, out CmErr err)
        {
            return Write(audEndptUID, name, (ep, old) => ep[name] = new JsonObject { ["Enable"] = value.Enable, ["Mode"] = value.Mode.ToString() }, out err);
        }

        /// <summary>
        /// Copies an event payload into managed arrays: int[] for CDT_Int32, string[] for
        /// CDT_String and ProcessInfo[] for CDT_ProcessInfo.
        /// </summary>
        public static bool ToCSWrappedArray(CmDataType datType, int arrLen, IntPtr arrDat, out object csArrDat)
        {
            switch (datType)
            {
                case CmDataType.CDT_Int32:
                    int[] ints = new int[arrLen];
                    if (arrLen > 0) Marshal.Copy(arrDat, ints, 0, arrLen);
                    csArrDat = ints;
                    return true;
                case CmDataType.CDT_String:
                    csArrDat = Enumerable.Range(0, arrLen).Select(i => Marshal.PtrToStringUni(Marshal.ReadIntPtr(arrDat, i * IntPtr.Size))).ToArray();
                    return true;
                case CmDataType.CDT_ProcessInfo:
                    csArrDat = Enumerable.Range(0, arrLen).Select(i => new ProcessInfo { FilePath = Marshal.PtrToStringUni(Marshal.ReadIntPtr(arrDat, i * IntPtr.Size)) }).ToArray();
                    return true;
                default:
                    csArrDat = null;
                    return false;
            }
        }

        private static readonly Type[] enumProperties = { typeof(CmDataFlow), typeof(CmJackType) };

        private static int EnumValue(string name)
        {
            foreach (Type type in enumProperties)
            {
                if (Enum.TryParse(type, name, out object value)) return (int)value;
            }
            throw new FormatException(name);
        }

        private static AudioFormat ToFormat(JsonNode node)
        {
            return new AudioFormat { Channels = (int)node["Channels"], BitDepth = (int)node["BitDepth"], SampleRate = (int)node["SampleRate"] };
        }

        private static bool Find(Guid audEndptUID, string name, out JsonObject endpoint, out CmErr err)
        {
            endpoint = null;
            if (endpoints == null || !endpoints.TryGetValue(audEndptUID, out endpoint))
            {
                err = CmErr.CE_DeviceNotFound;
                return false;
            }
            if (name == null || !endpoint.ContainsKey(name))
            {
                err = CmErr.CE_Unsupported;
                return false;
            }
            err = CmErr.CE_OK;
            return true;
        }

        private static bool Read<T>(Guid audEndptUID, string name, Func<JsonNode, T> convert, out T value, out CmErr err)
        {
            value = default(T);
            lock (sync)
            {
                if (!Find(audEndptUID, name, out JsonObject endpoint, out err)) return false;
                try
                {
                    value = convert(endpoint[name]);
                    return true;
                }
                catch (Exception)
                {
                    err = CmErr.CE_InvalidParameter;
                    return false;
                }
            }
        }

        private static bool Write(Guid audEndptUID, string name, Action<JsonObject, JsonNode> update, out CmErr err)
        {
            lock (sync)
            {
                if (!Find(audEndptUID, name, out JsonObject endpoint, out err)) return false;
                try
                {
                    update(endpoint, endpoint[name]);
                }
                catch (Exception)
                {
                    err = CmErr.CE_InvalidParameter;
                    return false;
                }
            }

            // Raised after the lock is released, so a handler may read the new value at once.
            switch (name)
            {
                case "VolumeLevelScalar":
                case "MutingState":
                    Raise(CmCallbackType.CCT_DeviceVolume, audEndptUID, CmDataType.CDT_String, new string[0]);
                    break;
                case "DefaultDevice":
                    Raise(CmCallbackType.CCT_DefaultDevice, audEndptUID, CmDataType.CDT_String, new string[0]);
                    break;
                case "DefaultFormat":
                    Raise(CmCallbackType.CCT_DefaultFormat, audEndptUID, CmDataType.CDT_String, new string[0]);
                    break;
                default:
                    Raise(CmCallbackType.CCT_EffectValue, audEndptUID, CmDataType.CDT_String, new[] { name });
                    break;
            }
            return true;
        }

        /// <summary>
        /// Hands the strings (or process paths) over as a native array of UTF-16 string pointers,
        /// valid only during the callback.
        /// </summary>
        private static void Raise(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, string[] data)
        {
            IntPtr[] strings = data.Select(Marshal.StringToHGlobalUni).ToArray();
            IntPtr array = Marshal.AllocHGlobal(IntPtr.Size * Math.Max(1, strings.Length));
            try
            {
                Marshal.Copy(strings, 0, array, strings.Length);
                Raise(cbType, audEndptUID, datType, strings.Length, array);
            }
            finally
            {
                foreach (IntPtr s in strings) Marshal.FreeHGlobal(s);
                Marshal.FreeHGlobal(array);
            }
        }

        /// <summary>
        /// The device state goes over as one native Int32.
        /// </summary>
        private static void Raise(Guid audEndptUID, CmDeviceState deviceState)
        {
            IntPtr array = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                Marshal.WriteInt32(array, (int)deviceState);
                Raise(CmCallbackType.CCT_DeviceState, audEndptUID, CmDataType.CDT_Int32, 1, array);
            }
            finally
            {
                Marshal.FreeHGlobal(array);
            }
        }

        private static void Raise(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, int arrLen, IntPtr array)
        {
            EventSettings settings;
            lock (sync)
            {
                settings = eventSettings;
            }
            settings.Callback?.Invoke(cbType, audEndptUID, datType, arrLen, array, settings.UserData);
        }
    }
}
