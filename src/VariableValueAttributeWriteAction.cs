/*
 * Writes a variable's value attribute (index 7) to the device. It reads the current online value
 * synchronously, keeps it with its flags, and passes the same value to SetValue. It then waits for
 * a callback. The callback ignores notifications that carry none of three flags, treats a
 * communication error as failure and anything else as success. VariableDownloadAction reads the
 * kept value for its audit trail event.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class VariableValueAttributeWriteAction : UploadDownloadAction
    {
        // ---------------------------------------------------------------------

		private readonly string _ActionName;

		// ---------------------------------------------------------------------

		private readonly short _AttributeIdx;
		/// <summary>
		/// Name and index are fixed in the constructor. The id is resolved from them when the
		/// action is built.
		/// </summary>
		private readonly string _AttributeName;
		private readonly int _AttributeId;

		/// <summary>
		/// Stays null until DoAction has read the value.
		/// </summary>
		private AttributeValue _AttributeValue;

        // ---------------------------------------------------------------------

		public VariableValueAttributeWriteAction(VariableDownloadAction parent)
			: base(parent)
		{
            // ------------
            _ActionName = "VARIABLE VALUE WRITE";

            _AttributeName = VARIABLE_VALUE;
			// Index 7, the same index the variable-value observe actions use.
			_AttributeIdx = 7;

			// ------------
			if (State == UploadDownloadActionState.Running)
			{
				try
				{
					// Resolved only if the action is still Running after the base constructor.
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
				// Kind, title and action type all come from the parent variable action.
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

		public AttributeValue GetAttributeValue()
		{
			// Null until DoAction runs, or if the read before it throws.
			return _AttributeValue;
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
		{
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
			try
			{
				// The value to write: the online dataset's one, into which PerformDownloadToDevice has copied the offline dataset.
				Types.tAttributeFlags aflags;
				Types.tParamFlags pflags;
				// The value that is read is the value passed to SetValue below.
				Types.IAttributeValueBase value = Manager.Host.SimpleObserve.TriggerObserve(_AttributeId, Types.eOnOfflineIdx.Online, out aflags, out pflags);
				// Saved before the write, so the audit event reports exactly what was written.
				_AttributeValue = new AttributeValue(value, aflags, pflags);

				// Completion comes through OnSetValueCallback. WaitCallbackEvent returns once that
				// callback sets the event.
				Manager.Host.SimpleObserve.SetValue(_AttributeId, Types.eOnOfflineIdx.Online, value, OnSetValueCallback);
				WaitCallbackEvent();
			}
			catch (Exception ex)
			{
				SetErrorState(ex.ToString());
			}
		}

		// ---------------------------------------------------------------------

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnSetValueCallback(Types.IAttributeValueBase value, Types.tParamFlags flags, int Attr, Types.eOnOfflineIdx enStatus)
		{
			// Synchronized, because the callback can run several times and these calls must not
			// overlap.
			TraceActionCallbackBegin(_ActionName);

			// --------------
			if (UpdateState())
			{
                // Notification flags come in "ANDed" pairs: a regular flag and an error flag.
                // They are not mutually exclusive, so we set the status
				// only if we found a successful notification (not an error).
                // Otherwise this method might be called sevral times with different
                // flags during attribute setting that both regular flag result
                // in, e.g., Error and Success statuses.
                                
                // 0x8000 - kABSMARKER_CommunicationError error flag
                // 0x40000 - further notification flag
                // 0x80000 - kABSMARKER_DisplayableItemUpdated regular flag - new value set on device
                if ((flags & (Types.tParamFlags.kABSMARKER_CommunicationError | Types.tParamFlags.kABSMARKER_DisplayableItemUpdated | (Types.tParamFlags)0x40000)) != 0)
                {
                    // Communication error
                    if ((flags & Types.tParamFlags.kABSMARKER_CommunicationError) == Types.tParamFlags.kABSMARKER_CommunicationError)
					{
                        // If both the error flag and a regular flag are set, the error wins.
                        SetErrorState(GetCommunicationErrorMessage());
					}
                    else // Success
					{
						SetState(UploadDownloadActionState.Success);
					}

					// Set only for the notifications above, so other notifications keep DoAction
					// waiting.
					SetCallbackEvent();
                }
            }
			else
			{
				// When UpdateState() is false, any notification releases the wait.
				SetCallbackEvent();
			}

			TraceActionCallbackEnd(_ActionName);
        }

		// ---------------------------------------------------------------------
    }
}
