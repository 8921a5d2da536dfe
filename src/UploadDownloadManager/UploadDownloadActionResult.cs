using DeviceDriverAccess;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
  /// <summary>
  /// Response result for upload and download manager actions
  /// </summary>
  internal enum UploadDownloadActionResult
  {
    /// <summary>
    /// Values are explicit, so reordering the members leaves their numbers unchanged.
    /// </summary>
    Success = 0,
    Error = 1,
    Abort = 2
  }
}
