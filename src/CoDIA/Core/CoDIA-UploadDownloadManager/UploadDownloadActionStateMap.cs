

/*
 * Maps each action state to the bracketed key that Dict localizes when the manager writes the
 * finished audit-trail entry.
 */
namespace ZenbeFen.DeviceDriver.UploadDownload
{
	struct UploadDownloadActionStateMap
	{
		#region public static methods

		public static string ToDictionaryKey(UploadDownloadActionState state)
		{
			string key;
			switch (state)
			{
				case UploadDownloadActionState.Running:
					key = "[UploadDownloadActionState.Running]";
					break;
				case UploadDownloadActionState.Success:
					key = "[UploadDownloadActionState.Success]";
					break;
				case UploadDownloadActionState.Timeout:
					key = "[UploadDownloadActionState.Timeout]";
					break;
				case UploadDownloadActionState.Error:
					key = "[UploadDownloadActionState.Error]";
					break;
				case UploadDownloadActionState.Cancel:
					key = "[UploadDownloadActionState.Cancel]";
					break;
				case UploadDownloadActionState.Abort:
					key = "[UploadDownloadActionState.Abort]";
					break;
				case UploadDownloadActionState.MethodAbort:
					key = "[UploadDownloadActionState.MethodAbort]";
					break;
				// An enum variable can hold an unnamed integer. For example,
				// (UploadDownloadActionState)9 falls through to ToString and yields "9", an
				// unbracketed key.
				default:
					key = state.ToString();
					break;
			}
			return key;
		}

		#endregion
	}
}
