

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// this type list is stable!
	// must add data at the end only and cannot modify the already assigned index.
	enum UploadDownloadActionState
	{
		/// <summary>
		/// Numeric order ranks severity, and the accumulator keeps the highest value seen.
		/// </summary>
		Running = 0,
		Success = 1,
		Timeout = 2,
		Error = 3,
		Cancel = 4,
		Abort = 5,
		MethodAbort = 6
	}
}
