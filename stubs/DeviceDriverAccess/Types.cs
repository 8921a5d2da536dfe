// Stand-in for the outside library DeviceDriverAccess.Types: the device driver's value types, flags and call-backs,
// with only the members that the upload/download manager uses.
using System;

namespace DeviceDriverAccess.Types
{
	public enum eTLOKind
	{
		undefined = 0,
		TLO_VARIABLE = 1,
		TLO_MENU = 2,
		TLO_METHOD = 3
	}

	public enum eOnOfflineIdx
	{
		Online = 0,
		Offline = 1
	}

	[Flags]
	public enum tAttributeFlags
	{
		AttributeFlag_Valid = 0x1
	}

	[Flags]
	public enum tParamFlags
	{
		kABSMARKER_NullData = 0x1,
		kABSMARKER_EndOfNormalObserver = 0x400,
		kABSMARKER_CommunicationError = 0x8000,
		kABSMARKER_DisplayableItemUpdated = 0x80000
	}

	[Flags]
	public enum eHandling
	{
		eHandling_ReadOnly = 0x1,
		eHandling_WriteOnly = 0x2
	}

	[Flags]
	public enum tListItemFlags
	{
		eFlagPresent = 0x1
	}

	public enum eMenuItemQualifier
	{
	}

	public enum eChangeScopeStatus
	{
		kChangeScope_Ok,
		kChangeScope_Timeout
	}

	public enum eMethodExecStatus
	{
		kMethodExec_Ok,
		kMethodExec_Abort,
		kMethodExec_ProgramError
	}

	public enum eINFOAttribute
	{
		atrINFOLabel = 1,
		atrINFOHandling = 4
	}

	public enum eFUNCAttribute
	{
		atrFUNCLabel = 1
	}

	public enum eMENUAttribute
	{
		atrMENULabel = 1,
		atrMENUMenuItemNames = 4
	}

	public delegate void tMethodExecCallBack(eMethodExecStatus status);
	public delegate void tChangeScopeCallBack(eChangeScopeStatus status);
	public delegate void tObserverCallBack(IAttributeValueBase value, tAttributeFlags attributeFlags, tParamFlags paramFlags, int attributeId, eOnOfflineIdx access);
	public delegate void tSetValueCallBack(IAttributeValueBase value, tParamFlags flags, int attributeId, eOnOfflineIdx access);

	public interface IAttributeValueBase
	{
	}

	public interface IAttrValueSingleValueBase : IAttributeValueBase
	{
		string GetValueString();
	}

	public interface IAttrValueBoolean : IAttributeValueBase
	{
		bool GetValue();
	}

	public interface IAttrValueHandling : IAttributeValueBase
	{
		eHandling GetValue();
	}

	public interface IAttrValueListValueBase : IAttributeValueBase
	{
		tListItemFlags GetItem_Flags(ushort index, IDeviceDriver deviceDriver, eOnOfflineIdx access);
	}

	public interface IAttrValueMenuItems : IAttrValueListValueBase
	{
		ushort GetItemCount();
		string GetItemAttribute_Name(ushort index);
		short GetItemAttribute_TLOId(ushort index);
		eTLOKind GetItemAttribute_Kind(ushort index);
		eMenuItemQualifier GetItemAttribute_Qualifier(ushort index);
	}
}
