/*
 * Upload variant that creates its value-reading child during explicit initialization and forwards
 * init and uninit to that child when it supports them.
 */
namespace ZenbeFen.DeviceDriver.UploadDownload
{
	internal sealed class VariableUploadAction2 : VariableUploadAction, INeedInitialization
	{
		public VariableUploadAction2(string tloName, UploadDownloadManager manager, MenuUploadAction parent)
			: base(tloName, manager, parent)
		{
		}

		#region INeedInitialization Members

		public void DoInitAction()
		{
			// Each call creates a new child, so initializing twice replaces the previous one.
			this._VariableValueAction = this.CreateVariableValueAction();
			if (this._VariableValueAction is INeedInitialization)
			{
				(this._VariableValueAction as INeedInitialization).DoInitAction();
			}
		}

		public void DoUninitAction()
		{
			if (this._VariableValueAction is INeedInitialization)
			{
				(this._VariableValueAction as INeedInitialization).DoUninitAction();
			}
		}

		#endregion
	}
}
