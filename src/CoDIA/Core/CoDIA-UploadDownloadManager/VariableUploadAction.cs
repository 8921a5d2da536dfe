/*
 * Specializes the variable action for upload. It reports the upload type and title and marks
 * write-only variables successful without reading them. It creates its value-reading child through
 * the manager's factory and keeps that child so a successful read can be audited against the
 * offline value.
 */
using System;
using CoDIA.Infrastructure.DesignByContract;
using DeviceDriverAccess;


namespace ZenbeFen.DeviceDriver.UploadDownload
{
	internal class VariableUploadAction : VariableAction
	{
		readonly string _ActionName = "VARIABLE UPLOAD";
		VariableValueAttributeObserveAction _ReadAction;

		public VariableUploadAction(string tloName, UploadDownloadManager manager, MenuUploadAction parent)
			: base(tloName, manager, parent)
		{
			this._ReadAction = null;
		}

		public override UploadDownloadActionType ActionType
		{
			get { return UploadDownloadActionType.UploadFromDevice; }
		}

		public override string ActionName
		{
			get { return this._ActionName; }
		}

		public override string ProgressTitle
		{
			get { return Dict(ProgressTitleUpload); }
		}

		protected override void CheckHandling(bool isReadOnly, bool isWriteOnly)
		{
			// A write-only variable cannot be read back, so it is closed as a success with the
			// reason text; isReadOnly does not affect an upload.
			if (isWriteOnly)
			{
				this.SetSuccessState("The HANDLING is WRITE-ONLY.");
			}
		}

		protected override UploadDownloadAction CreateVariableValueAction()
		{
			// Going through the manager lets UploadDownloadManager2 substitute its own read
			// action. The reference is kept for SendAuditTrailEvent.
			this._ReadAction = Manager.NewVariableValueAction(this);
			return this._ReadAction;
		}

		public override void SendAuditTrailEvent()
		{
			// No audit event is sent unless the read completed successfully.
			if (this._ReadAction != null && this._ReadAction.State == UploadDownloadActionState.Success)
			{
				AttributeValue readValue = this._ReadAction.GetAttributeValue();
				string dataSetValue = readValue.GetValue4AuditTrail();

				AttributeValue offlineValue = this.GetOfflineAttributeValue();
				string oldvalue = offlineValue.GetValue4AuditTrail();

				this.Manager.Host.AuditTrailVariableEvent(this.TloName, oldvalue, dataSetValue);
			}
		}

		private AttributeValue GetOfflineAttributeValue()
		{
			// On failure this returns AttributeValue.Empty and puts this action into the error
			// state. The audit entry is then written with the empty value's text as the old value.
			AttributeValue avalue = AttributeValue.Empty;
			try
			{
				DeviceDriverAccess.Types.tAttributeFlags aflags;
				DeviceDriverAccess.Types.tParamFlags pflags;
				// Reads the offline copy of the same attribute id that the read action observed
				// online.
				DeviceDriverAccess.Types.IAttributeValueBase ivalue = Manager.Host.SimpleObserve.TriggerObserve(this._ReadAction.AttributeId, DeviceDriverAccess.Types.eOnOfflineIdx.Offline, out aflags, out pflags);
				avalue = new AttributeValue(ivalue, aflags, pflags);
			}
			catch (Exception ex)
			{
				this.SetErrorState(ex.ToString());
			}
			return avalue;
		}
	}
}
