

/*
 * Folds a series of action states into the worst one seen, where a higher enum value counts as
 * worse.
 */
namespace ZenbeFen.DeviceDriver.UploadDownload
{
	class UploadDownloadActionStateAccumulator
	{
		UploadDownloadActionState _WorstState;

		#region state methods

		public UploadDownloadActionStateAccumulator()
		{
			// the accumulated state is resetted in this constructor
			this._WorstState = UploadDownloadActionState.Success;
		}

		public UploadDownloadActionState WorstState
		{
			get { return this._WorstState; }
		}

		#endregion


		#region update methods

		public void Update(UploadDownloadAction action)
		{
			if (action != null)
			{
				this.Update(action.State);
			}
		}

		public void Update(UploadDownloadActionState state)
		{
			int stateIndex = (int)this.WorstState;
			int newStateIndex = (int)state;
			// Only a strictly higher index replaces the current state. Running (0) never displaces
			// the initial Success (1), and Timeout (2) followed by Error (3) leaves Error.
			if (newStateIndex > stateIndex)
			{
				this._WorstState = state;
			}
		}

		#endregion
	}
}
