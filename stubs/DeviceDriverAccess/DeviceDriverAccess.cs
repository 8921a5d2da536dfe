// Stand-in for the outside library DeviceDriverAccess: the device driver's access interfaces,
// with only the members that the upload/download manager calls. The device driver program implements them.
namespace DeviceDriverAccess
{
	public interface IDeviceDriver
	{
	}

	public interface IAttributeIDTable
	{
		short GetTLOId(string tloName);
		Types.eTLOKind GetTLOKind(short tloId);
		int GetTLOAttributeId(short tloId, short attributeIdx);
	}

	public interface ISimpleObserve
	{
		void StartObserve(int attributeId, Types.eOnOfflineIdx access, Types.tObserverCallBack callback);
		void StopObserve(int attributeId, Types.eOnOfflineIdx access, Types.tObserverCallBack callback);
		Types.IAttributeValueBase TriggerObserve(int attributeId, Types.eOnOfflineIdx access, out Types.tAttributeFlags attributeFlags, out Types.tParamFlags paramFlags);
		void SetValue(int attributeId, Types.eOnOfflineIdx access, Types.IAttributeValueBase value, Types.tSetValueCallBack callback);
	}

	public interface IControlManagement
	{
		void AnyMenuItemEnterScope(int tloId, Types.eOnOfflineIdx access, Types.tChangeScopeCallBack callback);
		void AnyMenuItemExitScope(int tloId, Types.eOnOfflineIdx access, Types.tChangeScopeCallBack callback);
		void MethodMenuItemExecute(int attributeId, Types.eOnOfflineIdx access, Types.tMethodExecCallBack callback);
	}
}
