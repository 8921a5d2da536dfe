/*
 * Distinguishes reading from the device from writing to it; error reports choose their wording by
 * it.
 */
namespace ZenbeFen.DeviceDriver.UploadDownload
{
    enum UploadDownloadActionType
    {
        UploadFromDevice,
        DownloadToDevice
    }
}
