/*
 * Stand-in for the device's firmware update SDK, built into the same CmXearSDK.dll.
 */
namespace Zalrerel.FirmwareUpdateSDK
{
    public enum CmFirmwareIC
    {
        CFI_CM2025,
        CFI_CM2206,
    }
}
