/*
 * Actions that execute a method TLO during an upload or download. The base class looks up
 * attribute index 2 when it is built, but its DoAction, audit and report only log the feature as
 * not supported. The second class first checks validity, then starts execution with that attribute
 * id and waits without a timeout for the status callback. It maps the status to a state, collects
 * error messages, and adds them to the report only if the method was valid.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal class MethodExecuteAction : UploadDownloadAction
	{
		// ---------------------------------------------------------------------

		private readonly string _ActionName;
		/// <summary>
		/// Attribute index and name are fixed in the constructor. The id is resolved from them.
		/// </summary>
		private readonly short _AttributeIdx;
		private readonly string _AttributeName;
		private readonly int _AttributeId;

		// ---------------------------------------------------------------------

		public MethodExecuteAction(string tloName, UploadDownloadManager manager, MenuAction parent)
			: base(tloName, manager, parent)
		{
			// ------------
			_ActionName = "METHOD EXECUTE";
			_AttributeName = METHOD_EXECUTE;
			// Attribute index 2 of the method TLO is the target of execution.
			_AttributeIdx = 2;

			// ------------
			if (State == UploadDownloadActionState.Running)
			{
				try
				{
					// Looked up only while the base constructor left the action Running.
					// Otherwise, or on failure, the id stays 0.
					_AttributeId = Manager.Host.AttributeTable.GetTLOAttributeId(TloId, _AttributeIdx);
				}
				catch (Exception ex)
				{
					string error = "Failed to get TLO attribute identifier. AttributeIdx={0}({1}), TLO Name={2}, TLO Kind={3}, Exception={4}";
					SetErrorState(string.Format(error, _AttributeIdx, _AttributeName, TloName, TloKind, ex.ToString()));
				}
			}
		}

		// ---------------------------------------------------------------------

		public short AttributeIdx
		{
			get
			{
				return _AttributeIdx;
			}
		}

		// ---------------------------------------------------------------------

		public string AttributeName
		{
			get
			{
				return _AttributeName;
			}
		}

		// ---------------------------------------------------------------------

		public int AttributeId
		{
			get
			{
				return _AttributeId;
			}
		}

		// -------------------------------------------------------------------------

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

		public override string ProgressTitle
		{
			get
			{
				return Parent.ProgressTitle;
			}
		}

		// ---------------------------------------------------------------------

		public override Types.eTLOKind ExpectedTloKind
		{
			get
			{
				// The kind is fixed to TLO_METHOD and is not taken from the parent.
				return Types.eTLOKind.TLO_METHOD;
			}
		}

		// -------------------------------------------------------------------------

		protected override bool CanUpdateErrorCounter
		{
			get
			{
				// Failures of this action may update the error counter.
				return true;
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
			LogDevelop.NotImplementedPass(this, "The METHOD execution during up-download is not supported.");
		}

		// ---------------------------------------------------------------------

		public virtual void SendAuditTrailEvent()
		{
			LogDevelop.NotImplementedPass(this, "The METHOD audit trail during up-download is not supported.");
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
		{
			// ---------------
			UpdateLabel();
			// Every method ends up in the report as not executed, whatever its state.
			report.AppendFormat("METHOD: {0} - {1}", TloLabel, Dict("[Method-not-executed]"));

			LogDevelop.NotImplementedPass(this, "The METHOD error report generation during up-download is not supported.");
		}

		// ---------------------------------------------------------------------
	}

	// ========================================================================

	internal class MethodExecuteAction2 : MethodExecuteAction
	{
		// ---------------------------------------------------------------------

		private bool _LastKnownValidity;

		// ---------------------------------------------------------------------

		public MethodExecuteAction2(string tloName, UploadDownloadManager manager, MenuAction parent)
			: base(tloName, manager, parent)
		{
		}

		// ---------------------------------------------------------------------

		protected override void DoAction()
		{
			// Validity is observed first. If that observe fails, _LastKnownValidity stays false.
			ValidityAttributeObserveAction action = new ValidityAttributeObserveAction(this);
			ExecuteChildAction(action);

			if (UpdateState(action))
			{
				_LastKnownValidity = action.IsValid;

				if (!_LastKnownValidity)
				{
					// An invalid method is counted as a success with this message. Execution then
					// depends on what UpdateState() returns next.
					SetSuccessState("The VALIDITY is FALSE.");
				}
			}

			if (UpdateState())
			{
				try
				{
					// Execution is started on the attribute id resolved in the base constructor.
					// The callback releases the wait.
					Manager.Host.ControlManagement.MethodMenuItemExecute(
						AttributeId,
						Types.eOnOfflineIdx.Online,
						OnExecuteMethodCallback);

					WaitCallbackEvent();
				}
				catch (Exception ex)
				{
					SetErrorState(ex.ToString());
				}
			}
		}

		// ---------------------------------------------------------------------

		protected override void WaitCallbackEvent()
		{
			// Blocks until the callback arrives, with no time limit.
			WaitCallbackEventWithoutTimeout();
		}

		// ---------------------------------------------------------------------

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnExecuteMethodCallback(Types.eMethodExecStatus status)
		{
			TraceActionCallbackBegin(this.ActionName);

			// --------------
			if (UpdateState())
			{
				// The state is mapped only while UpdateState() is true. The event is set
				// afterwards on every path.
				switch (status)
				{
					// ---------------------------------------------
					// Method execution end.
					case Types.eMethodExecStatus.kMethodExec_Ok:
						{
							SetState(UploadDownloadActionState.Success);
							break;
						}
					
					// ---------------------------------------------
					// Function is invalid and unsuccessful.
					case Types.eMethodExecStatus.kMethodExec_Abort:
						{
							// A method abort is also what makes MenuUploadAction2 stop its
							// remaining items.
							SetMethodAbortState();

							Log.Error(this, string.Format(
								"Method aborted, TLO Name={0}, ErrorMessage='{1}'",
								TloName, ErrorMessage ?? "[NULL]"));
							break;
						}

					// ---------------------------------------------
					// Function is valid but unsuccessful.
					case Types.eMethodExecStatus.kMethodExec_ProgramError:
						{
							// The message is the default text appended to any messages already
							// collected.
							SetErrorState(GetAndTrackErrorMessage(Dict("[Method-execution-failed]")));
							break;
						}

					// ---------------------------------------------
					default:
						{
							SetErrorState("Unknown method execution result.");
							break;
						}
				}
			}

			// --------------
			SetCallbackEvent();

			TraceActionCallbackEnd(this.ActionName);
		}

		// ---------------------------------------------------------------------

		private string GetAndTrackErrorMessage(string defaultMessage)
        {
			// Appends the default text and returns the combined message.
			TrackErrorMessage(defaultMessage);
			return ErrorMessage;
		}

		// ---------------------------------------------------------------------

		public override void TrackErrorMessage(string errorMessage)
		{
			// Null or empty text is ignored. The first message is stored, and each later one is
			// added on a new line. Example: "A" then "B" gives "A" + newline + "B".
			if (!string.IsNullOrEmpty(errorMessage))
            {
				if (!AnyErrorMessage)
                {
					_ErrorMessage = errorMessage;
				}
				else
				{
					_ErrorMessage = _ErrorMessage + Environment.NewLine + errorMessage;
				}               
			}
		}

		// ---------------------------------------------------------------------

		public override void SendAuditTrailEvent()
		{
			// The event text holds the method marker and the translated final state.
			Manager.Host.AuditTrailFunctionEvent(TloName, string.Format("METHOD {0} {1}", Dict("[Method-execution]"), Dict(State)));
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
		{
			// ---------------
			UpdateLabel();

			if (AnyErrorMessage)
			{
				// Invalid methods, and methods whose validity could not be read, add nothing to
				// the report.
				if (_LastKnownValidity)
				{
					report.Append(ErrorMessage);
				}
			}
		}

		// ---------------------------------------------------------------------
	}
}
