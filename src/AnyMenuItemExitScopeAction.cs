/*
 * Asks the device's control management to leave the scope of this action's TLO and blocks until
 * the asynchronous status callback answers. DoAction sends the request with the online index and
 * waits on the callback event. The synchronized callback turns the status into a state and always
 * releases the wait. This step adds nothing to the error report.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class AnyMenuItemExitScopeAction : UploadDownloadAction
	{
		// ---------------------------------------------------------------------

		private readonly string _ActionName;

		// ---------------------------------------------------------------------

		public AnyMenuItemExitScopeAction(UploadDownloadAction parent)
			: base(parent)
		{
			// ------------
			_ActionName = "AnyMenuItemExitScope";

			// ------------
		}

		// ---------------------------------------------------------------------

		public override string ProgressTitle
		{
			get
			{
				// Title, expected kind and action type are the parent's, so this step runs in its
				// parent's context.
				return Parent.ProgressTitle;
			}
		}

		// ---------------------------------------------------------------------

		public override Types.eTLOKind ExpectedTloKind
		{
			get
			{
				return Parent.ExpectedTloKind;
			}
		}

		// ---------------------------------------------------------------------

		public override UploadDownloadActionType ActionType
		{
			get
			{
				return Parent.ActionType;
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

		protected override bool CanCancel
		{
			get
			{
				// This step, like the enter step, cannot be cancelled or aborted.
				return false;
			}
		}

		// ---------------------------------------------------------------------

		protected override bool CanAbort
		{
			get
			{
				return false;
			}
		}

		// ---------------------------------------------------------------------

		protected override void EnterActionScope()
		{
		}

		// ---------------------------------------------------------------------

		protected override void ExitActionScope()
		{
		}

		// ---------------------------------------------------------------------

		protected override void DoAction()
		{
			// Set to offline.
			try
			{
				// The callback sets the event that the next call waits on, so the request must
				// come before the wait.
				Manager.Host.ControlManagement.AnyMenuItemExitScope(TloId, Types.eOnOfflineIdx.Online, OnAnyMenuItemExitScopeCallback);
				WaitCallbackEvent();
			}
			catch (Exception ex)
			{
				// Any exception from the request or the wait becomes an error state carrying the
				// exception text.
				SetErrorState(ex.ToString());
			}
		}

		// ---------------------------------------------------------------------

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnAnyMenuItemExitScopeCallback(Types.eChangeScopeStatus enStatus)
		{
			TraceActionCallbackBegin(_ActionName);

			// --------------
			if (UpdateState())
			{
				// Ok gives Success and Timeout gives Error. Any other value gives an error naming
				// the status.
				switch (enStatus)
				{
					case Types.eChangeScopeStatus.kChangeScope_Ok: SetState(UploadDownloadActionState.Success); break;
					case Types.eChangeScopeStatus.kChangeScope_Timeout: SetState(UploadDownloadActionState.Error); break;
					default: SetErrorState(string.Format("OnAnyMenuItemExitScopeCallback: enStatus='{0}' is unknown.", enStatus)); break;
				}
			}

			// --------------
			SetCallbackEvent();

			// SetCallbackEvent has already run on every path before this trace.
			TraceActionCallbackEnd(_ActionName);
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
        {
		}

		// ---------------------------------------------------------------------
	}
}
