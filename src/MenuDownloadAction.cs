/*
 * Download flavour of the menu action. It reports DownloadToDevice and the download progress
 * title. It builds one download child per menu item: variables and menus directly, methods through
 * the manager's factory.
 */
using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class MenuDownloadAction : MenuAction
	{
		// ---------------------------------------------------------------------

		private readonly string _ActionName = "MENU DOWNLOAD";

		// -----------------------------------------------------------------------

		public MenuDownloadAction(string tloName, UploadDownloadManager manager)
			: base(tloName, manager)
		{
		}

		// -----------------------------------------------------------------------

		public MenuDownloadAction(string tloName, UploadDownloadManager manager, MenuDownloadAction parent)
			: base(tloName, manager, parent)
		{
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

		protected override UploadDownloadAction CreateChildAction(MenuItem item)
		{
			// Kinds other than variable, menu and method give null. The caller decides what a null
			// child means.
			UploadDownloadAction childAction = null;
			switch (item.TloKind)
			{
				case Types.eTLOKind.TLO_VARIABLE: childAction = new VariableDownloadAction(item.TloName, Manager, this); break;
				case Types.eTLOKind.TLO_MENU: childAction = new MenuDownloadAction(item.TloName, Manager, this); break;
                // Methods go through the manager so that it chooses the concrete method action
                // class.
                case Types.eTLOKind.TLO_METHOD: childAction = Manager.NewMethodExecuteAction(item.TloName, Manager, this); break;
			}

			return childAction;
		}
	}
}
