using System;
using System.Collections;
using System.Text;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal abstract class MenuAction : UploadDownloadAction
    {
        // ---------------------------------------------------------------------

		protected MenuAction(string tloName, UploadDownloadManager manager)
			: base(tloName, manager)
        {
        }

		// ---------------------------------------------------------------------

		protected MenuAction(string tloName, UploadDownloadManager manager, UploadDownloadAction parent)
			: base(tloName, manager, parent)
        {
        }

        // ---------------------------------------------------------------------

		public sealed override Types.eTLOKind ExpectedTloKind
		{
			get
			{
				return Types.eTLOKind.TLO_MENU;
			}
		}

        // ---------------------------------------------------------------------

		protected abstract UploadDownloadAction CreateChildAction(MenuItem item);

		// ---------------------------------------------------------------------

        protected sealed override void EnterActionScope()
        {
            // Progress 0: [0..100)
			OnProgress(ProgressPercent.Zero);

			// --------
			AnyMenuItemEnterScopeAction action = new AnyMenuItemEnterScopeAction(this);
			// The child's final state becomes this menu's state through UpdateState.
			ExecuteChildAction(action);
			UpdateState(action);

            // Progress 100: [100]
			OnProgress(ProgressPercent.Hundred);
        }

		// ---------------------------------------------------------------------

		protected sealed override void ExitActionScope()
		{
			// Progress 0: [0..100)
			OnProgress(ProgressPercent.Zero);

			// --------
			AnyMenuItemExitScopeAction action = new AnyMenuItemExitScopeAction(this);
			ExecuteChildAction(action);
			UpdateState(action);

            // Progress 100: [100]
			OnProgress(ProgressPercent.Hundred);
		}

		// ---------------------------------------------------------------------

		protected override void DoAction()
		{
			// 0. Check contains valid menu items or variables.
			CheckValidityAttributeObserveAction();

			// If VALIDITY was false, the state is already Success, so this returns false and the
			// items are skipped.
			if (UpdateState())
			{
			// --- 1. Observe MENU ITEMS
			// Progress 0: [0..100)
				OnProgress(ProgressPercent.Zero);

				MenuItemsAttributeObserveAction action = new MenuItemsAttributeObserveAction(this);
				ExecuteChildAction(action);

				// A null or empty item list goes straight to 100 percent without touching any
				// child.
				if (UpdateState(action) && action.Items != null)
				{
					int itemsCount = action.Items.Count;
					if (itemsCount > 0)
					{
						UploadDownloadActionStateAccumulator stateAccumulator = new UploadDownloadActionStateAccumulator();

	// --- 2. Execute any valid menu items (if there are any) in a sequential order.
						double itemPercent = 100d / itemsCount;

						for (int i = 0; i < itemsCount; i++)
						{
							// For a menu download, Cancel or Abort still returns true here, so the
							// remaining items keep running. Other menus stop at this point.
							if (!UpdateState())
							{
								break;
							}

							double progressPercent = (i + 1) * itemPercent;

							double start, count;
							// The two out values are used as the child's min and max percent
							// within this action's current range.
							CalcItemProgressPercentInterval(progressPercent, itemPercent, out start, out count);

							MenuItem item = (MenuItem)action.Items[i];

							UploadDownloadAction childAction = CreateChildAction(item);
							if (childAction != null)
							{
								ExecuteChildAction(childAction, start, count);
								stateAccumulator.Update(childAction);

								// For menu item, there is no exception handling.
								if (stateAccumulator.WorstState == UploadDownloadActionState.MethodAbort)
								{
									SetState(UploadDownloadActionState.MethodAbort);
									break;
								}
							}
							else
							{
								// Items of an unexpected kind are logged and skipped, but they
								// still advance the progress.
								string error = string.Format(
									"The menu item is ignored as its kind is unexpected. MenuItem TLO Name={0}, TLO Kind={1}",
									item.TloName, item.TloKind);

								Log.Error(this, error);
							}

							// Progress (i + 1) * itemPercent: (0..100)
							OnProgress(progressPercent);
						} // for (int i = 0; i < itemsCount; i++)

						// --- 3. Get the cumulative result.
						stateAccumulator.Update(State);
						if (stateAccumulator.WorstState != UploadDownloadActionState.Success)
						{
							SetState(stateAccumulator.WorstState);
						}
					} //if (itemsCount > 0)
				}
				// Progress 100: [100]
				OnProgress(ProgressPercent.Hundred);
			}
		}

		// ---------------------------------------------------------------------

		protected void CheckValidityAttributeObserveAction()
		{
			// An invalid menu is marked Success with a note. The note appears in the End log as an
			// ignored condition.
			ValidityAttributeObserveAction action = new ValidityAttributeObserveAction(this);
			ExecuteChildAction(action);

			if (UpdateState(action))
			{
				if (!action.IsValid)
				{
					SetSuccessState("The VALIDITY is FALSE.");
				}
			}
		}

		// ---------------------------------------------------------------------

		public override void GenerateErrorReport(StringBuilder report)
        {
			// only successful item reached parent level, others are in its child action.
			UploadDownloadActionState s = State;

			// A successful menu writes nothing. Failed children write their own text.
			if (s != UploadDownloadActionState.Success)
			{
				// -------------
				IList childs = GetChildActions();
				foreach (UploadDownloadAction child in childs)
				{
					int reportLength = report.Length;

					// Is not enter MENU error (i.e. it is MENU error).
					if (!(child is AnyMenuItemEnterScopeAction) || !HasEntityChilds)
					{
						child.GenerateErrorReport(report);

						// Needs read aheader to remove the MENU enter scope IsSuccess occurences.
						if (!(child is MenuAction) && (report.Length > reportLength))
						{
							report.Append(Environment.NewLine);
						}
					}
				}
			}
		}

		// ---------------------------------------------------------------------
	}
}
