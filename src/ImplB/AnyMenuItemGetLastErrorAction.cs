using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = CoDIA.HostToPResObjectService.ServiceTypes;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed partial class AnyMenuItemGetLastErrorAction : UploadDownloadAction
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

		public override void GenerateErrorReport(StringBuilder report)
        {
			// Do not do anything!
		}

		// ---------------------------------------------------------------------
	}
}
