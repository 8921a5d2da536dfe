/*
 * Upload flavour of the menu action. It builds upload children through the manager's factory
 * methods, and it can walk the finished child tree to send audit trail events. Menu children
 * recurse. Variable and method children each send their own event.
 */
using System.Collections;
using System.Collections.Generic;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
    // ========================================================================

    internal class MenuUploadAction : MenuAction
    {
		// ---------------------------------------------------------------------

		private readonly string _ActionName = "MENU UPLOAD";

		// -----------------------------------------------------------------------

		public MenuUploadAction(string tloName, UploadDownloadManager manager)
            : base(tloName, manager)
        {
        }

		// -----------------------------------------------------------------------

		public MenuUploadAction(string tloName, UploadDownloadManager manager, MenuUploadAction parent)
			: base(tloName, manager, parent)
        {
        }

		// ---------------------------------------------------------------------

		public override UploadDownloadActionType ActionType
		{
			get
			{
				return UploadDownloadActionType.UploadFromDevice;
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
				return Dict(ProgressTitleUpload); // "Uploading from Device ..."
			}
		}

		// ---------------------------------------------------------------------

		protected override UploadDownloadAction CreateChildAction(MenuItem item)
		{
			UploadDownloadAction childAction = null;
			switch (item.TloKind)
			{
				// All three kinds are built by the manager, so it picks the concrete subclasses.
				// Any other kind yields null.
				case Types.eTLOKind.TLO_VARIABLE: childAction = Manager.NewVariableUploadAction(item.TloName, Manager, this); break;
				case Types.eTLOKind.TLO_MENU: childAction = Manager.NewMenuUploadAction(item.TloName, Manager, this); break;
                case Types.eTLOKind.TLO_METHOD: childAction = Manager.NewMethodExecuteAction(item.TloName, Manager, this); break; 
			}

			return childAction;
		}

		// ---------------------------------------------------------------------

		public void GenerateAuditTrailEvents4AllChildItems()
		{
			// Only the children returned here are visited. Children of other types are skipped
			// silently.
			IList items = GetChildActions();

			foreach (UploadDownloadAction item in items)
			{
				// Because of this test, MenuUploadAction2 children also recurse, since they derive
				// from MenuUploadAction.
				if (item is MenuUploadAction) // TLO kind = 2
				{
					MenuUploadAction menuUploadAction = (MenuUploadAction)item;
					menuUploadAction.GenerateAuditTrailEvents4AllChildItems();
				}
				else if (item is VariableUploadAction) // TLO kind = 1
				{
					VariableUploadAction variableUploadAction = (VariableUploadAction)item;
					variableUploadAction.SendAuditTrailEvent();
				}
				else if (item is MethodExecuteAction)  // TLO kind = 3
				{
					MethodExecuteAction methodExecuteAction = (MethodExecuteAction)item;
					methodExecuteAction.SendAuditTrailEvent();
				}
			}
		}

        // ---------------------------------------------------------------------
    }
}
