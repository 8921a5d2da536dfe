/*
 * Runs an upload menu in two phases. First it creates every child action and initializes those
 * that need it, so their observers are already registered. Then it runs the children in order,
 * spreading progress over the items. Each child is uninitialized as soon as it has run, and any
 * left after an early stop are uninitialized at the end. The worst child state becomes the menu's
 * state.
 */
using System;
using System.Collections;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class MenuUploadAction2 : MenuUploadAction
	{
		// -----------------------------------------------------------------------

		public MenuUploadAction2(string tloName, UploadDownloadManager manager)
			: base(tloName, manager)
		{
		}

		// -----------------------------------------------------------------------

		public MenuUploadAction2(string tloName, UploadDownloadManager manager, MenuUploadAction parent)
			: base(tloName, manager, parent)
		{
		}

		// ---------------------------------------------------------------------

		protected override void DoAction()
		{
			// 1. Check contains valid menu items or variables.
			CheckValidityAttributeObserveAction();

			// Continues only if the validity check left this action able to go on.
			if (UpdateState())
			{
			// --- 2. Observe MENU ITEMS
			// Progress 0: [0..100)
				OnProgress(ProgressPercent.Zero);

				// Reads the menu's item list. Action.Items is filled only if this child succeeds.
				MenuItemsAttributeObserveAction action = new MenuItemsAttributeObserveAction(this);
				ExecuteChildAction(action);

                // A failed observe or a null list skips straight to 100 percent.
                if (UpdateState(action) && action.Items != null)
				{
					int itemsCount = action.Items.Count;
					if (itemsCount > 0)
					{
						// --- 3. Initialize any reachable elements 
						ArrayList childActionsBuffer = PreItemInitialization(itemsCount, action);

						// ---  3. Execute any valid menu items (if there are any) in a sequential order.
						UploadDownloadActionStateAccumulator stateAccumulator = new UploadDownloadActionStateAccumulator();
						// Example: 4 items give 25 per item, so the children end at 25, 50, 75 and
						// 100 percent.
						double itemPercent = 100d / itemsCount;

						for (int i = 0; i < childActionsBuffer.Count; i++)
						{
							if (!UpdateState())
							{
								break;
							}

							// Progress reached when child i finishes. With 4 items, i = 1 gives
							// 50.
							double progressPercent = (i + 1) * itemPercent;

							double start, count;
							CalcItemProgressPercentInterval(progressPercent, itemPercent, out start, out count);

							UploadDownloadAction childAction = (UploadDownloadAction)childActionsBuffer[i];
							if (childAction != null)
							{
								// Runs the child in its progress interval and then stops its
								// observer at once. Nulling the slot keeps the final cleanup loop
								// from uninitializing it twice.
								ExecuteChildAction(childAction, start, count);
								UninitializeChildAction(childAction);
								childActionsBuffer[i] = null;
								stateAccumulator.Update(childAction);

							// For menu item, there is no exception handling.
								 if (stateAccumulator.WorstState == UploadDownloadActionState.MethodAbort)
								{
									SetState(UploadDownloadActionState.MethodAbort);
									break;
								}
							}

							// Progress (i + 1) * itemPercent: (0..100)
							OnProgress(progressPercent);
						}

						// Uninitialize the children initialized up front that were not executed.
						foreach (UploadDownloadAction childAction in childActionsBuffer)
						{
							// Null slots fail the type test, so only unrun children are
							// uninitialized.
							UninitializeChildAction(childAction);
						}

						// --- 3. Get the cumulative result.
						stateAccumulator.Update(State);
						// This action's own state joins the accumulator, so an earlier non-success
						// state is kept.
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

		/// <summary>
		/// Creating and initializing every child before any runs lets observer answers arrive
		/// early. The buffer holds only non-null children, in item order.
		/// </summary>
		private ArrayList PreItemInitialization(int itemCount, MenuItemsAttributeObserveAction menuItemsAction)
		{
			ArrayList childActionsBuffer = new ArrayList();

			for (int i = 0; i < itemCount; i++)
			{
				MenuItem item = (MenuItem)menuItemsAction.Items[i];
				UploadDownloadAction childAction = CreateChildAction(item);

				if (childAction != null)
				{
					childActionsBuffer.Add(childAction);

					if (childAction is INeedInitialization)
					{
						(childAction as INeedInitialization).DoInitAction();
					}
				}
				else
				{
					// The item is skipped, not counted as a failure, so the menu can still
					// succeed.
					string error = string.Format(
						"The menu item is ignored as its kind is unexpected. MenuItem TLO Name={0}, TLO Kind={1}",
						item.TloName, item.TloKind);
					Log.Error(this, error);
				}
			}
			return childActionsBuffer;
		}


		/// <summary>
		/// Children that do not implement INeedInitialization need no cleanup.
		/// </summary>
		private void UninitializeChildAction(UploadDownloadAction childAction)
		{
			if (childAction is INeedInitialization)
			{
				(childAction as INeedInitialization).DoUninitAction();
			}
		}

		// ---------------------------------------------------------------------
	}
}
