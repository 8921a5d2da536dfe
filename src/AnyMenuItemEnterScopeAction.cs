/*
 * Makes the device's control management enter the scope of this action's menu, with the online
 * index, and blocks until the asynchronous status callback arrives. DoAction starts the request
 * and waits on the callback event; the synchronized callback turns the status into a state and
 * always sets the event. The error report covers only TLO_MENU objects that did not succeed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class AnyMenuItemEnterScopeAction : UploadDownloadAction
	{
		// ---------------------------------------------------------------------

		private readonly string _ActionName;
		
		// ---------------------------------------------------------------------

		public AnyMenuItemEnterScopeAction(UploadDownloadAction parent)
			: base(parent)
		{
			// ------------
			_ActionName = "AnyMenuItemEnterScope";
		}

		// ---------------------------------------------------------------------

		public override string ProgressTitle
		{
			get
			{
				// Progress title, expected TLO kind and action type all come from the parent, so
				// this step reports under the parent's context.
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
				// Returning false here and in CanAbort marks the scope change as neither
				// cancellable nor abortable.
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
			// Set to online.
			try
			{
				// The callback may run on another thread, and it is the only place that sets the
				// event WaitCallbackEvent blocks on.
				Manager.Host.ControlManagement.AnyMenuItemEnterScope(TloId, Types.eOnOfflineIdx.Online, OnAnyMenuItemEnterScopeCallback);
				WaitCallbackEvent();
			}
			catch (Exception ex)
			{
				// Covers a throwing request and a failed wait. The full exception text becomes the
				// error message.
				SetErrorState(ex.ToString());
			}
		}

		// ---------------------------------------------------------------------

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnAnyMenuItemEnterScopeCallback(Types.eChangeScopeStatus enStatus)
		{
			// Synchronized, so the callback cannot overlap another synchronized member of this
			// instance.
			TraceActionCallbackBegin(_ActionName);

			// --------------
			if (UpdateState())
			{
				// The status is mapped only while UpdateState() reports true. The event below is
				// set either way, so DoAction is never left waiting.
				switch (enStatus)
				{
					case Types.eChangeScopeStatus.kChangeScope_Ok: SetState(UploadDownloadActionState.Success); break;
					// A timeout becomes a plain Error with no message, unlike the unknown-status
					// branch.
					case Types.eChangeScopeStatus.kChangeScope_Timeout: SetState(UploadDownloadActionState.Error); break;
					default: SetErrorState(string.Format("OnAnyMenuItemEnterScopeCallback: enStatus='{0}' is unknown.", enStatus)); break;
				}
			}

			// --------------
			SetCallbackEvent();

			TraceActionCallbackEnd(_ActionName);
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
        {
			// ---------------
			UploadDownloadActionState s = State;
			// Successful steps add nothing. Failures of other TLO kinds are also left out.
			if (s != UploadDownloadActionState.Success)
			{
				// Only consider MENU enter scope.
				if (TloKind == Types.eTLOKind.TLO_MENU)
				{
				// --- Build a string to hold the error.
					UpdateLabel();
					report.AppendFormat("MENU: {0} - {1}", TloLabel, Dict(s));

					// --- Transfer top level error from first level child to error report.
					if (AnyErrorMessage)
					{
						// Example output: "MENU: <label> - <state text>: <message>".
						report.AppendFormat(": {0}", ErrorMessage);
					}
				}
			}
		}
	}
}
