/*
 * Shared flow for variable upload and download. Validity is checked first, and an invalid variable
 * ends as a success with a message. Otherwise handling is read and the subclass judges it. While
 * the state allows, a value action made by the subclass is then run. Subclasses supply the
 * handling check, the value action and the audit event, and the report lists non-successful
 * variables with their children's messages.
 */
using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal abstract class VariableAction : UploadDownloadAction
    {
        // ---------------------------------------------------------------------

		protected UploadDownloadAction _VariableValueAction;

		// ---------------------------------------------------------------------

        protected VariableAction(string tloName, UploadDownloadManager manager)
			: base(tloName, manager)
        {
        }

        // ---------------------------------------------------------------------

		protected VariableAction(string tloName, UploadDownloadManager manager, UploadDownloadAction parent)
			: base(tloName, manager, parent)
        {
        }

		// ---------------------------------------------------------------------

		public sealed override Types.eTLOKind ExpectedTloKind
		{
			get
			{
				// Sealed, so every variable action checks the TLO_VARIABLE kind.
				return Types.eTLOKind.TLO_VARIABLE;
			}
		}

        // -------------------------------------------------------------------------

        protected override bool CanUpdateErrorCounter
        {
            get
            {
                return true;
            }
        }

        // -------------------------------------------------------------------------

        protected sealed override void EnterActionScope()
		{
		}

        // -------------------------------------------------------------------------

        protected sealed override void ExitActionScope()
		{
		}

        // -------------------------------------------------------------------------

        protected override void DoAction()
		{
			// 0. Check is valid.
			ValidityAttributeObserveAction a_validityAction = new ValidityAttributeObserveAction(this);
			// Each check below runs only if the earlier child left a usable state.
			ExecuteChildAction(a_validityAction);

			if (UpdateState(a_validityAction))
			{
				if (!a_validityAction.IsValid)
				{
					// An invalid variable is reported as a success, so it does not count as a
					// failure. Handling is not read.
					SetSuccessState("The VALIDITY is FALSE.");
				}
				else
				{
			// --- 1. Observe HANDLING.
					HandlingAttributeObserveAction a_handlingAction = new HandlingAttributeObserveAction(this);
					ExecuteChildAction(a_handlingAction);

					if (UpdateState(a_handlingAction))
					{
						// The subclass decides whether read-only or write-only handling ends the
						// action.
						CheckHandling(a_handlingAction.IsReadOnly, a_handlingAction.IsWriteOnly);
					}
				}
			}

		// --- 2. Execute reading or writing.
			if (UpdateState())
			{
				// Created only once. A value action already in the field is reused.
				if (_VariableValueAction == null)
				{
					_VariableValueAction = CreateVariableValueAction();
				}

				// --- REMARK: The check of variable type and/or class is not done here.
				//     That case is already covered by the type converter 
				//     VariableValueAttributeReadAction.ValueToByteArray() and by vswReqAccessVarial::Verify() (called from servedModuleB.cs).

				ExecuteChildAction(_VariableValueAction);
				// The value action's result becomes this action's state.
				UpdateState(_VariableValueAction);
			}
		}

		// ---------------------------------------------------------------------

		protected abstract void CheckHandling(bool isReadOnly, bool isWriteOnly);

		// ---------------------------------------------------------------------

		protected abstract UploadDownloadAction CreateVariableValueAction();

		// ---------------------------------------------------------------------

		public abstract void SendAuditTrailEvent();

		// ---------------------------------------------------------------------

        public override void GenerateErrorReport(StringBuilder report)
        {
			// only successful item reached parent level, others are in its child action.
			UploadDownloadActionState s = State;

			// Example output: "VARIABLE: <label> - <state text>: <messages>".
			if (s != UploadDownloadActionState.Success)
			{
				// --- Build a string to hold the error.
				UpdateLabel();
				report.AppendFormat("VARIABLE: {0} - {1}", TloLabel, Dict(s));

				// Transfer top level error from first level child to error report.
				string msg = GetErrorMessageWithChildren();
				if (msg != null)
				{
					report.AppendFormat(": {0}", msg);
				}
			}
		}

		// ---------------------------------------------------------------------
	}
}
