/*
 * Manager variant whose factory overrides build the "2" action types. It forwards tracked error
 * messages to the action currently executing. During upload, it limits the online-to-offline copy
 * to the variables whose validity observation passed, collecting their ids by walking the action
 * tree.
 */
using System.Collections;


namespace ZenbeFen.DeviceDriver.UploadDownload
{
	public class UploadDownloadManager2 : UploadDownloadManager
	{
		#region construction

		public UploadDownloadManager2()
		{
		}

		#endregion // construction

		#region private methods

		/// <summary>
		/// Recurses into menu children and appends the ids of valid variables to tloList in tree
		/// order.
		/// </summary>
		private void GetValidVariablesFromUpDownloadMenu(UploadDownloadAction action, ArrayList tloList)
		{
			foreach (UploadDownloadAction childAction in action.GetChildActions())
			{
				if (childAction is ValidityAttributeObserveAction)
				{
					if (!(childAction as ValidityAttributeObserveAction).IsValid)
					{
						// An invalid validity action at menu level stops the scan of that menu's
						// remaining siblings, so later variables in the same menu are not copied.
						break;
					}
				}

				if (childAction is MenuAction)
				{
					this.GetValidVariablesFromUpDownloadMenu(childAction, tloList);
				}

				if (childAction is VariableAction)
				{
					// Only a variable's first validity child counts: its TloId is added if that
					// child is valid, and the loop stops either way. Variables without a validity
					// child add nothing.
					foreach (UploadDownloadAction grandChildAction in childAction.GetChildActions())
					{
						if (grandChildAction is ValidityAttributeObserveAction)
						{
							if (!(grandChildAction as ValidityAttributeObserveAction).IsValid)
							{
								break;
							}
							tloList.Add((grandChildAction as ValidityAttributeObserveAction).TloId);
							break;
						}
					}
				}
			}
		}

		#endregion // private methods

		#region override methods

		public override void TrackErrorMessage(string errorMessage)
		{
			// Null and empty messages are dropped.
			if (errorMessage != null)
			{
				if (errorMessage != string.Empty)
				{
					// The volatile field is read once into a local, so a reset to null after the
					// check cannot reach the call.
					UploadDownloadAction action = this._ExecutingAction;
					if (action != null)
					{
						action.TrackErrorMessage(errorMessage);
					}
				}
			}
		}

		internal override void CopyOnlineToOffline()
		{
			ArrayList tloList = new ArrayList();

			// for upload were the validity attribute is not valis skip this TLO
			this.GetValidVariablesFromUpDownloadMenu(this._Action, tloList);
			// Completion arrives through HostAsyncOperationCallback, which PerformUploadFromDevice
			// waits on after this call.
			this._Host.CopyOnlineToOffline(new DeviceDriverAccess.Types.tMethodExecCallBack(this.HostAsyncOperationCallback), tloList);
		}

		internal override MethodExecuteAction NewMethodExecuteAction(string tloName, UploadDownloadManager manager, MenuAction parent)
		{
			return new MethodExecuteAction2(tloName, manager, parent);
		}

		internal override MenuUploadAction NewMenuUploadAction(string menu, UploadDownloadManager manager)
		{
			return new MenuUploadAction2(menu, manager);
		}

		internal override MenuUploadAction NewMenuUploadAction(string menu, UploadDownloadManager manager, MenuUploadAction parent)
		{
			return new MenuUploadAction2(menu, manager, parent);
		}

		internal override VariableUploadAction NewVariableUploadAction(string tloName, UploadDownloadManager manager, MenuUploadAction parent)
		{
			return new VariableUploadAction2(tloName, manager, parent);
		}

		internal override VariableValueAttributeObserveAction NewVariableValueAction(VariableUploadAction variableUploadAction)
		{
			return new VariableValueAttributeObserveAction2(variableUploadAction);
		}

		#endregion // override methods
	}
}
