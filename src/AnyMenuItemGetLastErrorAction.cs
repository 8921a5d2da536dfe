/*
 * Reads the device's last communication error text for a TLO named by a fixed variable name and
 * stores it as this action's message. It does one synchronous observe of attribute index 7 on the
 * online dataset, with no callback and no wait. On failure it only logs a warning.
 */
using System;
using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class AnyMenuItemGetLastErrorAction : UploadDownloadAction
    {
		// ---------------------------------------------------------------------

		public const string VarName_LastCommunicationError = "__DDC__LASTCOMMUNICATIONERROR";

		// -------------------------------------------------------------------------

		private readonly string _ActionName;

		// ---------------------------------------------------------------------

		public AnyMenuItemGetLastErrorAction(
			UploadDownloadManager manager,
			UploadDownloadAction parent)
			: base(VarName_LastCommunicationError, manager, parent)
		{
			// ------------
			_ActionName = "AnyMenuItemGetLastError";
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
				// The fixed kind does not depend on the parent, because the target is always the
				// named variable.
				return Types.eTLOKind.TLO_VARIABLE;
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

		protected override void EnterActionScope()
		{
			// Do not do anything!
		}

		// ---------------------------------------------------------------------

		protected override void ExitActionScope()
		{
			// Do not do anything!
		}

		// ---------------------------------------------------------------------

		protected override void DoAction()
		{
			// The text of the device's last communication error becomes this action's error message.
			try
			{
				Types.tAttributeFlags aflags;
				Types.tParamFlags pflags;
				// Index 7 is also the attribute index the variable-value actions in this code use.
				int attributeId = Manager.Host.AttributeTable.GetTLOAttributeId(TloId, 7);
				// The 'as' cast yields null if the value is not a single value, and then nothing
				// is stored.
				Types.IAttrValueSingleValueBase value = Manager.Host.SimpleObserve.TriggerObserve(attributeId, Types.eOnOfflineIdx.Online, out aflags, out pflags) as Types.IAttrValueSingleValueBase;
				if (value != null)
				{
					// Sets success, so the fetched text never turns this step into a failure.
					SetSuccessState(value.GetValueString());
				}
			}
			catch (Exception ex)
			{
				// The exception is only logged, and the state is left as it was.
				Log.Warn(this, ex.ToString());
			}
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
        {
			// Do not do anything!
		}

		// ---------------------------------------------------------------------
	}
}
