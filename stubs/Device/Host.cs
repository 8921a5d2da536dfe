// Stand-in for the device driver program's IUploadDownloadHost, over the stand-in Device: it records, in order,
// the notifications, progress and error messages and audit-trail events it receives, copies between the device's
// datasets, answers every asynchronous call, and gives plain English for the library's dictionary keys.
using System;
using System.Collections;
using System.Collections.Generic;
using DeviceDriverAccess;
using DeviceDriverAccess.Types;
using ZenbeFen.DeviceDriver.UploadDownload;

namespace StandIns
{
	public sealed class Host : IUploadDownloadHost
	{
		static readonly Dictionary<string, string> _English = new Dictionary<string, string>
		{
			{ "[Upload-from-device]", "Uploading from device ..." },
			{ "[Download-to-device]", "Downloading to device ..." },
			{ "[UploadDownlad-ProgressFormat]", "{0} ({1} errors)" },
			{ "[Upload-started]", "Upload started." },
			{ "[Upload-finished-format]", "Upload finished: {0}.{1}" },
			{ "[Upload-failed-message-format]", "The upload failed.{0}" },
			{ "[Download-started]", "Download started." },
			{ "[Download-finished-format]", "Download finished: {0}.{1}" },
			{ "[Download-failed-message-format]", "The download failed.{0}" },
			{ "[Errors-during-upload]", "Errors during the upload:" },
			{ "[Errors-during-download]", "Errors during the download:" },
			{ "[Device-might-be-in-non-consistent-state]", "The device might be in a non-consistent state." },
			{ "[Please-repeat-download]", "Please repeat the download." },
			{ "[Offline-dataset-not-modified]", "The offline dataset was not modified." },
			{ "[Communication-error-occurred]", "A communication error occurred." },
			{ "[Method-execution]", "execution" },
			{ "[Method-execution-failed]", "The method execution failed." },
			{ "[Method-not-executed]", "not executed" },
			{ "[UploadDownloadActionState.Running]", "running" },
			{ "[UploadDownloadActionState.Success]", "succeeded" },
			{ "[UploadDownloadActionState.Timeout]", "timed out" },
			{ "[UploadDownloadActionState.Error]", "failed" },
			{ "[UploadDownloadActionState.Cancel]", "cancelled" },
			{ "[UploadDownloadActionState.Abort]", "aborted" },
			{ "[UploadDownloadActionState.MethodAbort]", "aborted by a method" }
		};

		readonly Device _Device;

		// What the host received, in order.
		public readonly List<string> Received = new List<string>();

		// The manager that gets the device's method error messages, as the device driver program hands them on.
		public UploadDownloadManager Manager;

		// The caller's reaction to a progress message (message, percent).
		public Action<string, int> OnProgress;

		public Host(Device device, string menuName)
		{
			_Device = device;
			_Device.ReportErrorMessage = message => Manager.TrackErrorMessage(message);
			UploadMenuName = DownloadMenuName = PrintMenuName = menuName;
		}

		public IDeviceDriver DeviceDriver { get { return _Device; } }
		public IAttributeIDTable AttributeTable { get { return _Device; } }
		public ISimpleObserve SimpleObserve { get { return _Device; } }
		public IControlManagement ControlManagement { get { return _Device; } }

		public string UploadMenuName { get; set; }
		public string DownloadMenuName { get; set; }
		public string PrintMenuName { get; set; }
		public bool IsConnectionBroken { get; set; }

		public void NotifyUploadBegin() { Received.Add("NotifyUploadBegin"); }
		public void NotifyUploadEnd() { Received.Add("NotifyUploadEnd"); }
		public void NotifyDownloadBegin() { Received.Add("NotifyDownloadBegin"); }
		public void NotifyDownloadEnd() { Received.Add("NotifyDownloadEnd"); }
		public void NotifyVariableDownloaded(int tloId) { Received.Add("NotifyVariableDownloaded " + GetTLOInfo(tloId)); }

		// The device has no automatic refreshs, online request or block modes to switch.
		public void DisableAutomaticRefreshs() { }
		public void EnableAutomaticRefreshs() { }
		public void OnlineRequest(bool onlineRequired) { }
		public void SaveBlockModesAndSetOutOfService() { }
		public void RestoreBlockModes() { }

		public void SendProgressMessage(string message, int percent)
		{
			Received.Add(string.Format("Progress {0}%: {1}", percent, message));
			if (OnProgress != null)
			{
				OnProgress(message, percent);
			}
		}

		public void SendErrorMessage(string message) { Received.Add("Error: " + message); }

		public void AuditTrailFunctionEvent(string tloName, string action) { Received.Add(string.Format("Audit {0}: {1}", tloName, action)); }
		public void AuditTrailVariableEvent(string tloName, string value) { Received.Add(string.Format("Audit {0}: {1}", tloName, value)); }
		public void AuditTrailVariableEvent(string tloName, string fromvalue, string tovalue) { Received.Add(string.Format("Audit {0}: {1} -> {2}", tloName, fromvalue, tovalue)); }

		public void CopyOnlineToOffline(tMethodExecCallBack callback)
		{
			CopyOnlineToOffline(callback, null);
		}

		public void CopyOnlineToOffline(tMethodExecCallBack callback, IList tloIds)
		{
			foreach (Variable variable in _Device.Variables)
			{
				if (tloIds == null || tloIds.Contains(_Device.GetTLOId(variable.Name)))
				{
					variable.OfflineValue = variable.OnlineValue;
				}
			}
			callback(eMethodExecStatus.kMethodExec_Ok);
		}

		public void CopyOfflineToOnline(tMethodExecCallBack callback)
		{
			foreach (Variable variable in _Device.Variables)
			{
				variable.OnlineValue = variable.OfflineValue;
			}
			callback(eMethodExecStatus.kMethodExec_Ok);
		}

		public void RefreshOnlineDataset(tMethodExecCallBack callback)
		{
			foreach (Variable variable in _Device.Variables)
			{
				variable.OnlineValue = variable.DeviceValue;
			}
			callback(eMethodExecStatus.kMethodExec_Ok);
		}

		// The device's variables depend on no others.
		public void ComputeAttributeRelations(eOnOfflineIdx access) { }

		public void SetDatasetModified(tMethodExecCallBack callback)
		{
			callback(eMethodExecStatus.kMethodExec_Ok);
		}

		public string GetTLOInfo(int tloId)
		{
			return _Device.Find(tloId).Name;
		}

		public string DictionaryLookupAndLocalize(string key)
		{
			string text;
			return _English.TryGetValue(key, out text) ? text : key;
		}
	}
}
