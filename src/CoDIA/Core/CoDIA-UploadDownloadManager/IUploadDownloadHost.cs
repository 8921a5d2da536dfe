/*
 * Lists the services the upload/download manager needs from its host: device-driver access
 * objects, begin and end notifications, online requests, refresh suppression, progress and error
 * messages, audit trail entries, dataset copies and refreshes, block-mode handling, and localized
 * text lookup. The manager calls most of these in nested begin/end pairs, closing each pair in a
 * finally block.
 */
using DeviceDriverAccess;
using CoDIA.Infrastructure.DesignByContract;
using CoDIA.Infrastructure.Logging;


namespace ZenbeFen.DeviceDriver.UploadDownload
{
	public interface IUploadDownloadHost
	{
		#region

        [System.ObsoleteAttribute("Added because of worse design of the IAttrValueListValueBase interface (the IAttrValueListValueBase.GetItem_Flags method has IDeviceDriver as an argument). Will be removed in further verions.")]
        DeviceDriverAccess.IDeviceDriver DeviceDriver { get; }

        DeviceDriverAccess.IAttributeIDTable AttributeTable { get; }

        DeviceDriverAccess.ISimpleObserve SimpleObserve { get; }

		DeviceDriverAccess.IControlManagement ControlManagement { get; }

        #endregion

		void NotifyUploadBegin();
		void NotifyUploadEnd();
		void NotifyDownloadBegin();
		void NotifyDownloadEnd();

		void NotifyVariableDownloaded(int tloId);

		void DisableAutomaticRefreshs();
		void EnableAutomaticRefreshs();
		/// <summary>
		/// The manager passes true before any device work and false in a finally block, so every
		/// true is matched by a false.
		/// </summary>
		void OnlineRequest(bool onlineRequired);


		string UploadMenuName { get; }
		string DownloadMenuName { get; }
		string PrintMenuName { get; }

		void SendProgressMessage(string message, int percent);
		void SendErrorMessage(string message);
		bool IsConnectionBroken { get; }

		void AuditTrailFunctionEvent(string tloName, string action);
		void AuditTrailVariableEvent(string tloName, string value);
		void AuditTrailVariableEvent(string tloName, string fromvalue, string tovalue);

		/// <summary>
		/// The manager blocks on an event without a timeout until the callback runs, so an
		/// implementation must invoke the callback or the caller waits forever.
		/// </summary>
		void CopyOnlineToOffline(DeviceDriverAccess.Types.tMethodExecCallBack callback);
		void CopyOnlineToOffline(DeviceDriverAccess.Types.tMethodExecCallBack callback, System.Collections.IList tloIds);
		void CopyOfflineToOnline(DeviceDriverAccess.Types.tMethodExecCallBack callback);
		void ComputeAttributeRelations(DeviceDriverAccess.Types.eOnOfflineIdx access);
		void SetDatasetModified(DeviceDriverAccess.Types.tMethodExecCallBack callback);
		void RefreshOnlineDataset(DeviceDriverAccess.Types.tMethodExecCallBack callback);

		[System.ObsoleteAttribute("This method is obsolete and will be removed in further versions.")]
		string GetTLOInfo(int tloId);
		/// <summary>
		/// During a download the manager pairs this with RestoreBlockModes in a finally block.
		/// </summary>
		void SaveBlockModesAndSetOutOfService();
		void RestoreBlockModes();

		string DictionaryLookupAndLocalize(string key);
	}
}
