using System;
using System.Text;
using System.Threading;

using DeviceDriverAccess;
using CoDIA.Infrastructure.DesignByContract;
using CoDIA.Infrastructure.Logging;


namespace ZenbeFen.DeviceDriver.UploadDownload
{
	public class UploadDownloadManager
	{
		// message key string constants
		const string _uploadStarted = "[Upload-started]";
		const string _uploadFinished = "[Upload-finished-format]";
		const string _uploadFailed = "[Upload-failed-message-format]";
		const string _downloadStarted = "[Download-started]";
		const string _downloadFinished = "[Download-finished-format]";
		const string _downloadFailed = "[Download-failed-message-format]";
		const string _errorsDuringDownload = "[Errors-during-download]";
		const string _errorsDuringUpload = "[Errors-during-upload]";
		const string _nonConsistantState = "[Device-might-be-in-non-consistent-state]";
		const string _repeatDownload = "[Please-repeat-download]";
		const string _offlineNotModified = "[Offline-dataset-not-modified]";


		#region private properties

		protected IUploadDownloadHost _Host;

		internal volatile UploadDownloadAction _Action;
		internal volatile UploadDownloadAction _ExecutingAction;
		protected AutoResetEvent _HostAsyncOperationCompletedEvent;
		internal bool _CopyToOffline;

		#endregion // private properties


		#region construction


		public UploadDownloadManager()
		{
			this._Host = null;

			this._Action = null;
			this._ExecutingAction = null;
			this._HostAsyncOperationCompletedEvent = new AutoResetEvent(false);
			this._CopyToOffline = false;
		}

		[Obsolete("This constructor is obsolete. Use DI property Host instead.")]
		public UploadDownloadManager(IUploadDownloadHost host)
		{
			DbC.RequireParameterNotNull(this, host);
			this._Host = host;

			this._Action = null;
			this._ExecutingAction = null;
			this._HostAsyncOperationCompletedEvent = new AutoResetEvent(false);
			this._CopyToOffline = false;
		}

		public IUploadDownloadHost Host
		{
			set
			{
				DbC.RequireParameterNotNull(this, value);
				this._Host = value;
			}
			get { return this._Host; }
		}

		public string Dict(string key)
		{
			DbC.RequireMemberNotNull(this, this._Host);
			return this._Host.DictionaryLookupAndLocalize(key);
		}

		public bool IsActive
		{
			get { return !(this._Action == null); }
		}

		#endregion // construction


		#region public API

		// upload menu (let you choose accurate on/off-line dataset)
		public bool PerformUploadFromDevice(bool copyToOffline)
		{
			bool ok = true;
			UploadDownloadActionState actionState = UploadDownloadActionState.Error;

			DbC.RequireMemberNotNull(this, this._Host);
			Log.Info(this, string.Format("PerformUploadFromDevice(copyToOffline={0})", copyToOffline));

			if (this.IsActive)
			{
				Log.Debug(this, "The previous action is not finished.");
				ok = false;
			}
			else
			{
				this._CopyToOffline = copyToOffline;
				string errorReport = null;
				try
				{
					string menu;
					if (copyToOffline)
					{
						menu = this.Host.UploadMenuName;
					}
					else
					{
						menu = this.Host.PrintMenuName;
					}

					// create the menu action (and its children) to execute with upload or download
					this._Action = this.NewMenuUploadAction(menu, this);
					DbC.Assert(this, this._Action is MenuUploadAction, "_Action must be a MenuUploadAction");

					this.OnProgress(this._Action.ProgressTitle, 0);

					try
					{
						this._Host.NotifyUploadBegin();

						if (this._Action.IsCancelRequested)
						{
							actionState = UploadDownloadActionState.Cancel;
							ok = false;
						}
						else
						{
							// request online state on until upload completed)
							try
							{
								this._Host.OnlineRequest(true);

								if (this._Action.IsCancelRequested)
								{
									actionState = UploadDownloadActionState.Cancel;
									ok = false;
								}
								else
								{
									// preventing further actions
									try
									{
										this._Host.DisableAutomaticRefreshs();

										this._Host.AuditTrailFunctionEvent(menu, this.Dict(_uploadStarted));

										this._Action.Execute();
										actionState = this._Action.State;
										if (actionState == UploadDownloadActionState.Success)
										{
											if (copyToOffline)
											{
#if !NOAUDITTRAIL
												(this._Action as MenuUploadAction).GenerateAuditTrailEvents4AllChildItems();
#endif
												// copying to the offline dataset

												Log.Trace(this, "Sync online -> offline.");
												this.CopyOnlineToOffline();
												// (synchroneously)
												this._HostAsyncOperationCompletedEvent.WaitOne();

												Log.Trace(this, "Compute attribute relations.");
												// update the dependent Attribute values
												this._Host.ComputeAttributeRelations(DeviceDriverAccess.Types.eOnOfflineIdx.Offline);

												// update the host - might send the refresh-request to other modules
												this._Host.SetDatasetModified(new DeviceDriverAccess.Types.tMethodExecCallBack(this.HostAsyncOperationCallback));
												// the asynchron method-execute callback-function is exit
												this._HostAsyncOperationCompletedEvent.WaitOne();
											}
										}
									}
									finally
									{
										errorReport = this.GenerateErrorReport();
										this._Host.AuditTrailFunctionEvent(menu, string.Format(this.Dict(_uploadFinished), this.Dict(UploadDownloadActionStateMap.ToDictionaryKey(actionState)), errorReport));

										this._Host.EnableAutomaticRefreshs();
									}
								}
							}
							finally
							{
								this._Host.OnlineRequest(false);
							}
						}
					}
					finally
					{
						this._Host.NotifyUploadEnd();
						this.SendErrorMessage(actionState, errorReport, this.Dict(_uploadFailed));
					}
				}
				finally
				{
					this.HideProgress();
					this._Action = null;
					this._ExecutingAction = null;
					Log.Info(this, string.Format("PerformUploadFromDevice(copyToOffline={0}), Finished({1}){2}", copyToOffline, actionState, errorReport));
				}
			}
			if (ok)
			{
				ok = (actionState == UploadDownloadActionState.Success);
			}
			return ok;
		}

		// download 
		public bool PerformDownloadToDevice()
		{
			bool ok = true;
			UploadDownloadActionState actionState = UploadDownloadActionState.Error;

			DbC.RequireMemberNotNull(this, this._Host);
			Log.Info(this, "PerformDownloadToDevice()");

			if (this.IsActive)
			{
				Log.Debug(this, "The previous action is not finished.");
				ok = false;
			}
			else
			{
				string errorReport = null;
				try
				{
					string menu = this._Host.DownloadMenuName;

					// start the menu action (and its children) to execute with upload or download
					this._Action = new MenuDownloadAction(menu, this);

					this.OnProgress(this._Action.ProgressTitle, 0);

					try
					{
						this._Host.NotifyDownloadBegin();

						if (this._Action.IsCancelRequested)
						{
							actionState = UploadDownloadActionState.Cancel;
							ok = false;
						}
						else
						{
							// request online state on until download completed)
							try
							{
								this._Host.OnlineRequest(true);

								if (this._Action.IsCancelRequested)
								{
									actionState = UploadDownloadActionState.Cancel;
									ok = false;
								}
								else
								{
									try
									{
										// preventing further actions
										this._Host.DisableAutomaticRefreshs();

										try
										{
											// blocks on complex models will get set to out of service; save actual mode
											this._Host.SaveBlockModesAndSetOutOfService();

											if (this._Action.IsCancelRequested)
											{
												actionState = UploadDownloadActionState.Cancel;
												ok = false; // download was canceled
											}
											else
											{
												try
												{
													this._Host.AuditTrailFunctionEvent(menu, this.Dict(_downloadStarted));

													Log.Trace(this, "Sync offline -> online.");
													this._Host.CopyOfflineToOnline(new DeviceDriverAccess.Types.tMethodExecCallBack(this.HostAsyncOperationCallback));
													// (synchroneously)
													this._HostAsyncOperationCompletedEvent.WaitOne();

													this._Host.ComputeAttributeRelations(DeviceDriverAccess.Types.eOnOfflineIdx.Online);

													// the user defined asynchron HOST-communication method-execute request
													this._Action.Execute();
													actionState = this._Action.State;
												}
												finally
												{
													errorReport = this.GenerateErrorReport();
													this._Host.AuditTrailFunctionEvent(menu, string.Format(this.Dict(_downloadFinished), this.Dict(UploadDownloadActionStateMap.ToDictionaryKey(actionState)), errorReport));
												}
											}
										}
										finally
										{
											// restore user defined block mode setting if set out of service before
											this._Host.RestoreBlockModes();
										}
									}
									finally
									{
										this._Host.EnableAutomaticRefreshs();
									}
								}

								// synchron to HOST
								this._Host.RefreshOnlineDataset(new DeviceDriverAccess.Types.tMethodExecCallBack(this.HostAsyncOperationCallback));
								// the asynchron method-execute callback-function is exit
								this._HostAsyncOperationCompletedEvent.WaitOne();
							}
							finally
							{
								this._Host.OnlineRequest(false);
							}
						}
					}
					finally
					{
						this._Host.NotifyDownloadEnd();
						this.SendErrorMessage(actionState, errorReport, this.Dict(_downloadFailed));
					}
				}
				finally
				{
					this.HideProgress();
					this._Action = null;
					this._ExecutingAction = null;
					Log.Info(this, string.Format("PerformDownloadToDevice(), Finished({0}){1}", actionState, errorReport));
				}
			}
			if (ok)
			{
				ok = (actionState == UploadDownloadActionState.Success);
			}
			return ok;
		}

		// call this method only out of the upload or download call-back
		public bool CancelAction()
		{
			bool ok = false;
			UploadDownloadAction action = this._Action;
			if (action != null)
			{
				action.Cancel();
				ok = true;
			}
			return ok;
		}

		#endregion // public API

		public virtual void TrackErrorMessage(string errorMessage)
		{
			LogDevelop.NotImplementedPass(this, "The error messages tracking is not supported.");
		}

		#region internal protected / virtual methods

		internal virtual MethodExecuteAction NewMethodExecuteAction(string tloName, UploadDownloadManager manager, MenuAction parent)
		{
			DbC.RequireParameterNotNull(this, tloName, manager, parent);
			return new MethodExecuteAction(tloName, manager, parent);
		}

		internal virtual MenuUploadAction NewMenuUploadAction(string menu, UploadDownloadManager manager)
		{
			DbC.RequireParameterNotNull(this, menu, manager);
			return new MenuUploadAction(menu, manager);
		}

		internal virtual MenuUploadAction NewMenuUploadAction(string menu, UploadDownloadManager manager, MenuUploadAction parent)
		{
			DbC.RequireParameterNotNull(this, menu, manager, parent);
			return new MenuUploadAction(menu, manager, parent);
		}

		internal virtual VariableUploadAction NewVariableUploadAction(string tloName, UploadDownloadManager manager, MenuUploadAction parent)
		{
			DbC.RequireParameterNotNull(this, tloName, manager, parent);
			return new VariableUploadAction(tloName, manager, parent);
		}

		internal virtual VariableValueAttributeObserveAction NewVariableValueAction(VariableUploadAction variableUploadAction)
		{
			DbC.RequireParameterNotNull(this, variableUploadAction);
			return new VariableValueAttributeObserveAction(variableUploadAction);
		}

		internal virtual void SendErrorMessage(UploadDownloadActionState result, string errorReport, string errorMessageFormat)
		{
			if (this._Host != null)
			{
				if ((result == UploadDownloadActionState.Error) || (errorReport != null))
				{
					if (errorMessageFormat != null)
					{
						this._Host.SendErrorMessage(string.Format(errorMessageFormat, errorReport));
					}
				}
			}
		}

		internal virtual void CopyOnlineToOffline()
		{
			DbC.RequireMemberNotNull(this, this._Host);
			this._Host.CopyOnlineToOffline(new DeviceDriverAccess.Types.tMethodExecCallBack(this.HostAsyncOperationCallback));
		}

		#endregion // internal virtual methods

		#region protected methods

		protected void HostAsyncOperationCallback(DeviceDriverAccess.Types.eMethodExecStatus status)
		{
			if (status != DeviceDriverAccess.Types.eMethodExecStatus.kMethodExec_Ok)
			{
				Log.Warn(this, string.Format("HostAsyncOperationCallback: Status={0}", status));
			}
			this._HostAsyncOperationCompletedEvent.Set();
		}

		#endregion // protected methods

		#region private methods

		private void OnProgress(string message, int percent)
		{
			this._Host.SendProgressMessage(message, percent);
		}

		private void HideProgress()
		{
			this._Host.SendProgressMessage(string.Empty, 101); 
		}

		private string GenerateErrorReport()
		{
			string report = null;
			UploadDownloadAction action = this._Action;
			if (action != null)
			{
				if (action.State != UploadDownloadActionState.Success)
				{
					StringBuilder sb = new StringBuilder();
					action.GenerateErrorReport(sb);
					if (sb.Length > 0)
					{
						bool download = action.ActionType == UploadDownloadActionType.DownloadToDevice;

						StringBuilder sbReport = new StringBuilder();
						sbReport.Append(Environment.NewLine);
						if (download)
						{
							sbReport.Append(this.Dict(_errorsDuringDownload));
							sbReport.Append(Environment.NewLine);
							sbReport.Append(sb.ToString());
							sbReport.Append(Environment.NewLine);
							sbReport.Append(this.Dict(_nonConsistantState));
							sbReport.Append(Environment.NewLine);
							sbReport.Append(this.Dict(_repeatDownload));
						}
						else
						{
							sbReport.Append(this.Dict(_errorsDuringUpload));
							sbReport.Append(Environment.NewLine);
							sbReport.Append(sb.ToString());
							sbReport.Append(Environment.NewLine);
							sbReport.Append(this.Dict(_offlineNotModified));
						}
						sbReport.Append(Environment.NewLine);

						report = sbReport.ToString();
					}
				}
			}
			return report;
		}

		#endregion // private methods
	}
}
