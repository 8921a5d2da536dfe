/*
 * Downloads one variable. The shared variable flow runs first, with a read-only check that skips
 * the write and an attribute write child. While the state is still good, the host is then told the
 * variable was downloaded and an audit trail event is sent. The audit event uses the value the
 * write child sent.
 */
using System.Text;

using Types = DeviceDriverAccess.Types;
using CoDIA.Infrastructure.Logging;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class VariableDownloadAction : VariableAction
	{
		// ---------------------------------------------------------------------

		private VariableValueAttributeWriteAction _WriteAction;

		// ---------------------------------------------------------------------

		private readonly string _ActionName = "VARIABLE DOWNLOAD";

		// ---------------------------------------------------------------------

		public VariableDownloadAction(string tloName, UploadDownloadManager manager, MenuDownloadAction parent)
			: base(tloName, manager, parent)
		{
			// ------------
			_WriteAction = null;
		}

		// ---------------------------------------------------------------------

		public override UploadDownloadActionType ActionType
		{
			get
			{
				return UploadDownloadActionType.DownloadToDevice;
			}
		}

		// ---------------------------------------------------------------------

		public override string ActionName
		{
			get
			{
				return _ActionName;
			}
		}

		// ---------------------------------------------------------------------

		public override string ProgressTitle
		{
			get
			{
				return Dict(ProgressTitleDownload); // "Downloading to Device ..."
			}
		}

        // ---------------------------------------------------------------------

		protected override void DoAction()
		{
			// Runs validity, handling and the write child. The steps below depend on the state
			// this leaves.
			base.DoAction();

			if (UpdateState())
			{
				// --- Proceed with notification about successful transfer.
				Manager.Host.NotifyVariableDownloaded(TloId);
				// Sends an event only if the write child succeeded.
				SendAuditTrailEvent();
			}
		}

		// ---------------------------------------------------------------------

		protected override void CheckHandling(bool isReadOnly, bool isWriteOnly)
		{
			if (isReadOnly)
			{
				// A read-only variable is skipped as a success with this message. No write
				// happens.
				SetSuccessState("The HANDLING is READ-ONLY.");
			}
		}

		// ---------------------------------------------------------------------

		protected override UploadDownloadAction CreateVariableValueAction()
		{
			// Kept in a field so that SendAuditTrailEvent can read the written value and the write
			// state.
			_WriteAction = new VariableValueAttributeWriteAction(this);
			return _WriteAction;
		}

		// ---------------------------------------------------------------------

		public override void SendAuditTrailEvent()
		{
			if (_WriteAction != null && _WriteAction.State == UploadDownloadActionState.Success)
			{
				// This is the value read just before SetValue, which is also the value that was
				// written.
				AttributeValue value = _WriteAction.GetAttributeValue();
				string newStringValue = value.GetValue4AuditTrail();
				Manager.Host.AuditTrailVariableEvent(TloName, newStringValue);
			}
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
        {
			// For variable data only the methodAbort is provided.
			base.GenerateErrorReport(report);
		}

		// ---------------------------------------------------------------------
	}
}
