/*
 * Stand-in for the device's firmware update SDK, built into the same CmXearSDK.dll: it writes
 * nothing to a device. Update checks that a device of the VID/PID is connected (an endpoint of the
 * XearSDK stand-in) and that the firmware file can be read, then reports the progress of the
 * file's blocks and succeeds.
 */
using System;
using System.IO;
using System.Linq;

namespace Zalrerel.FirmwareUpdateSDK
{
    public enum CmFirmwareIC
    {
        CFI_CM2025,
        CFI_CM2206,
    }

    public static class FirmwareUpdater
    {
        private const int BlockSize = 4096;

        /// <summary>
        /// progress gets the percentage done, 0 to 100, from the calling thread.
        /// </summary>
        public static bool Update(CmFirmwareIC firmwareIC, int vid, int pid, string firmwarePath, Action<int> progress, out XearSDK.CmErr err)
        {
            XearSDK.GetAudioEndpoints(out Guid[] endpoints, out err);
            if (!endpoints.Any(uid => XearSDK.GetProperty(uid, "USBVendorID", out int v, out _) && v == vid &&
                                      XearSDK.GetProperty(uid, "USBProductID", out int p, out _) && p == pid))
            {
                err = XearSDK.CmErr.CE_DeviceNotFound;
                return false;
            }

            byte[] firmware;
            try
            {
                firmware = File.ReadAllBytes(firmwarePath);
            }
            catch (Exception)
            {
                firmware = new byte[0];
            }
            if (firmware.Length == 0)
            {
                err = XearSDK.CmErr.CE_InvalidParameter;
                return false;
            }

            for (int written = 0; written < firmware.Length; written += BlockSize)
            {
                progress?.Invoke(100 * written / firmware.Length);
            }
            progress?.Invoke(100);
            err = XearSDK.CmErr.CE_OK;
            return true;
        }
    }
}
