// Stand-in for the field device, as the device driver program reaches it through DeviceDriverAccess
// (IDeviceDriver, IAttributeIDTable, ISimpleObserve, IControlManagement). Its caller builds its menus, variables
// and methods in code; every answer is computed from them, at once, on the caller's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceDriverAccess;
using DeviceDriverAccess.Types;

namespace StandIns
{
	public class Tlo
	{
		public readonly string Name;
		public readonly eTLOKind Kind;
		public string Label;
		public bool Valid = true;

		internal Tlo(string name, string label, eTLOKind kind)
		{
			Name = name;
			Label = label;
			Kind = kind;
		}
	}

	public sealed class Menu : Tlo
	{
		public readonly List<string> Items;
		public readonly HashSet<string> NotPresent = new HashSet<string>();

		internal Menu(string name, string label, string[] items) : base(name, label, eTLOKind.TLO_MENU)
		{
			Items = new List<string>(items);
		}
	}

	public sealed class Variable : Tlo
	{
		public eHandling Handling = eHandling.eHandling_ReadOnly | eHandling.eHandling_WriteOnly;
		public string DeviceValue;
		public string OnlineValue;
		public string OfflineValue;
		// The text of its communication failure; null: it communicates.
		public string CommunicationError;

		internal Variable(string name, string label) : base(name, label, eTLOKind.TLO_VARIABLE)
		{
		}
	}

	public sealed class Method : Tlo
	{
		public eMethodExecStatus Result;
		// Reported while it runs; null: none.
		public string ErrorMessage;
		public int Executions;

		internal Method(string name, string label) : base(name, label, eTLOKind.TLO_METHOD)
		{
		}
	}

	public sealed class Device : IDeviceDriver, IAttributeIDTable, ISimpleObserve, IControlManagement
	{
		// The variable in which the device keeps the text of its last communication failure.
		public const string LastCommunicationError = "__DDC__LASTCOMMUNICATIONERROR";

		// The attribute indexes that have no name in DeviceDriverAccess.Types.
		const int ExecuteIdx = 2, ValidityIdx = 3, ValueIdx = 7;

		// TLO id = index + 1
		readonly List<Tlo> _Tlos = new List<Tlo>();

		// Where a method's error messages go while it runs.
		public Action<string> ReportErrorMessage;

		// The observations started and not yet stopped.
		public int OpenObservations;

		public Menu AddMenu(string name, string label, params string[] items)
		{
			return Add(new Menu(name, label, items));
		}

		public Variable AddVariable(string name, string label, string deviceValue, string onlineValue, string offlineValue)
		{
			return Add(new Variable(name, label) { DeviceValue = deviceValue, OnlineValue = onlineValue, OfflineValue = offlineValue });
		}

		public Method AddMethod(string name, string label, eMethodExecStatus result)
		{
			return Add(new Method(name, label) { Result = result });
		}

		public IEnumerable<Variable> Variables
		{
			get { return _Tlos.OfType<Variable>(); }
		}

		internal Tlo Find(int tloId)
		{
			if (tloId < 1 || tloId > _Tlos.Count)
			{
				throw new ArgumentException(string.Format("Unknown TLO id {0}.", tloId));
			}
			return _Tlos[tloId - 1];
		}

		T Add<T>(T tlo) where T : Tlo
		{
			_Tlos.Add(tlo);
			return tlo;
		}

		// ---- IAttributeIDTable

		public short GetTLOId(string tloName)
		{
			return (short)(_Tlos.FindIndex(tlo => tlo.Name == tloName) + 1);
		}

		public eTLOKind GetTLOKind(short tloId)
		{
			return Find(tloId).Kind;
		}

		public int GetTLOAttributeId(short tloId, short attributeIdx)
		{
			Tlo tlo = Find(tloId);
			bool known = attributeIdx == (short)eINFOAttribute.atrINFOLabel || attributeIdx == ValidityIdx
				|| (tlo is Variable && (attributeIdx == (short)eINFOAttribute.atrINFOHandling || attributeIdx == ValueIdx))
				|| (tlo is Menu && attributeIdx == (short)eMENUAttribute.atrMENUMenuItemNames)
				|| (tlo is Method && attributeIdx == ExecuteIdx);
			if (!known)
			{
				throw new ArgumentException(string.Format("TLO '{0}' has no attribute {1}.", tlo.Name, attributeIdx));
			}
			return tloId * 256 + attributeIdx;
		}

		// ---- ISimpleObserve

		public void StartObserve(int attributeId, eOnOfflineIdx access, tObserverCallBack callback)
		{
			Tlo tlo = Find(attributeId >> 8);
			int attributeIdx = attributeId & 0xFF;
			tParamFlags flags = 0;
			IAttributeValueBase value;

			if (attributeIdx == ValidityIdx)
			{
				value = new BooleanValue(tlo.Valid);
			}
			else if (attributeIdx == (int)eINFOAttribute.atrINFOLabel)
			{
				value = new StringValue(tlo.Label);
			}
			else if (tlo is Menu)
			{
				value = new MenuItemsValue(this, (Menu)tlo);
			}
			else if (attributeIdx == (int)eINFOAttribute.atrINFOHandling)
			{
				value = new HandlingValue(((Variable)tlo).Handling);
			}
			else
			{
				// The value: observing the online dataset reads it from the device.
				Variable variable = (Variable)tlo;
				flags = tParamFlags.kABSMARKER_EndOfNormalObserver;
				if (access == eOnOfflineIdx.Online)
				{
					flags = Communicate(variable);
					if (flags == tParamFlags.kABSMARKER_DisplayableItemUpdated)
					{
						variable.OnlineValue = variable.DeviceValue;
					}
				}
				value = TriggerObserve(attributeId, access, out _, out _);
			}
			OpenObservations++;
			// An answer without AttributeFlag_Valid is the device's final one.
			callback(value, 0, flags, attributeId, access);
		}

		public void StopObserve(int attributeId, eOnOfflineIdx access, tObserverCallBack callback)
		{
			// Every observation was answered at once in StartObserve: only the count is left to update.
			OpenObservations--;
		}

		public IAttributeValueBase TriggerObserve(int attributeId, eOnOfflineIdx access, out tAttributeFlags attributeFlags, out tParamFlags paramFlags)
		{
			Variable variable = (Variable)Find(attributeId >> 8);
			attributeFlags = 0;
			paramFlags = 0;
			return new StringValue(access == eOnOfflineIdx.Online ? variable.OnlineValue : variable.OfflineValue);
		}

		public void SetValue(int attributeId, eOnOfflineIdx access, IAttributeValueBase value, tSetValueCallBack callback)
		{
			Variable variable = (Variable)Find(attributeId >> 8);
			tParamFlags flags = Communicate(variable);
			if (flags == tParamFlags.kABSMARKER_DisplayableItemUpdated)
			{
				variable.DeviceValue = ((IAttrValueSingleValueBase)value).GetValueString();
			}
			callback(value, flags, attributeId, access);
		}

		tParamFlags Communicate(Variable variable)
		{
			if (variable.CommunicationError == null)
			{
				return tParamFlags.kABSMARKER_DisplayableItemUpdated;
			}
			Variable lastError = _Tlos.Find(tlo => tlo.Name == LastCommunicationError) as Variable;
			if (lastError != null)
			{
				lastError.OnlineValue = variable.CommunicationError;
			}
			return tParamFlags.kABSMARKER_CommunicationError;
		}

		// ---- IControlManagement

		public void AnyMenuItemEnterScope(int tloId, eOnOfflineIdx access, tChangeScopeCallBack callback)
		{
			Find(tloId);
			callback(eChangeScopeStatus.kChangeScope_Ok);
		}

		public void AnyMenuItemExitScope(int tloId, eOnOfflineIdx access, tChangeScopeCallBack callback)
		{
			Find(tloId);
			callback(eChangeScopeStatus.kChangeScope_Ok);
		}

		public void MethodMenuItemExecute(int attributeId, eOnOfflineIdx access, tMethodExecCallBack callback)
		{
			Method method = (Method)Find(attributeId >> 8);
			method.Executions++;
			if (method.ErrorMessage != null)
			{
				ReportErrorMessage(method.ErrorMessage);
			}
			callback(method.Result);
		}

		// ---- attribute values

		sealed class StringValue : IAttrValueSingleValueBase
		{
			readonly string _Value;
			public StringValue(string value) { _Value = value; }
			public string GetValueString() { return _Value; }
		}

		sealed class BooleanValue : IAttrValueBoolean
		{
			readonly bool _Value;
			public BooleanValue(bool value) { _Value = value; }
			public bool GetValue() { return _Value; }
		}

		sealed class HandlingValue : IAttrValueHandling
		{
			readonly eHandling _Value;
			public HandlingValue(eHandling value) { _Value = value; }
			public eHandling GetValue() { return _Value; }
		}

		sealed class MenuItemsValue : IAttrValueMenuItems
		{
			readonly Device _Device;
			readonly Menu _Menu;

			public MenuItemsValue(Device device, Menu menu)
			{
				_Device = device;
				_Menu = menu;
			}

			public ushort GetItemCount() { return (ushort)_Menu.Items.Count; }
			public string GetItemAttribute_Name(ushort index) { return _Menu.Items[index]; }
			public short GetItemAttribute_TLOId(ushort index) { return _Device.GetTLOId(_Menu.Items[index]); }

			public eTLOKind GetItemAttribute_Kind(ushort index)
			{
				short tloId = GetItemAttribute_TLOId(index);
				return tloId == 0 ? eTLOKind.undefined : _Device.GetTLOKind(tloId);
			}

			public eMenuItemQualifier GetItemAttribute_Qualifier(ushort index) { return default(eMenuItemQualifier); }

			public tListItemFlags GetItem_Flags(ushort index, IDeviceDriver deviceDriver, eOnOfflineIdx access)
			{
				return _Menu.NotPresent.Contains(_Menu.Items[index]) ? 0 : tListItemFlags.eFlagPresent;
			}
		}
	}
}
