/*
 * Observes a variable's value attribute, at index 7. The observe counts as finished when the value
 * is updated, when a communication error is flagged, or when the normal observer ends without null
 * data, and the raw value is kept. The second class starts the observer in DoInitAction, before it
 * runs. Its DoAction only waits for the callback, and DoUninitAction stops the observer.
 */
using System;

using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal class VariableValueAttributeObserveAction : AttributeObserveAction
	{
		// -------------------------------------------------------------------------

		private Types.IAttributeValueBase _Value;

		// -------------------------------------------------------------------------

		public VariableValueAttributeObserveAction(UploadDownloadAction parent)
			: base(7, VARIABLE_VALUE, parent)
		{
			// -------------------
			_Value = null;
		}

		// -------------------------------------------------------------------------

		public Types.IAttributeValueBase Value
		{
			get
			{
				return _Value;
			}
		}

		// -------------------------------------------------------------------------

		protected override bool CheckEndObserveConditions()
		{
			// A. The attribute value has to satisfy one of the following conditions:
			// --- 1. Attribute updated (kABSMARKER_DisplayableItemUpdated = 0x00080000)
			// --- 2. Communication error (kABSMARKER_CommunicationError = 0x00008000)
			// --- 3. End of normal observer (kABSMARKER_EndOfNormalObserver = 0x00000400)

			AttributeValue av = GetAttributeValue();

			// ---------
			bool isConditionOk = false;
			// Checked in this order: an update wins even if an error flag is also set.
			if ((av.ParameterFlags & Types.tParamFlags.kABSMARKER_DisplayableItemUpdated) == Types.tParamFlags.kABSMARKER_DisplayableItemUpdated)
			{
				isConditionOk = true;
			}
			else if ((av.ParameterFlags & Types.tParamFlags.kABSMARKER_CommunicationError) == Types.tParamFlags.kABSMARKER_CommunicationError)
			{
				// A communication error ends the observe, but as an error carrying the device's
				// error text.
				SetErrorState(GetCommunicationErrorMessage());
				isConditionOk = true;
			}
			else if ((av.ParameterFlags & Types.tParamFlags.kABSMARKER_EndOfNormalObserver) == Types.tParamFlags.kABSMARKER_EndOfNormalObserver &&
				(av.ParameterFlags & Types.tParamFlags.kABSMARKER_NullData) != Types.tParamFlags.kABSMARKER_NullData)
			{
				// An end of the normal observer counts only when the null-data flag is clear.
				isConditionOk = true;
			}

			return isConditionOk;
		}

		// -------------------------------------------------------------------------

		protected override void ParseAttributeValue()
		{
			AttributeValue av = GetAttributeValue();
			// The value is stored as it arrives. No type check is done here.
			_Value = av.Value;
		}

		// -------------------------------------------------------------------------
	}

	// ========================================================================

	internal sealed class VariableValueAttributeObserveAction2 : VariableValueAttributeObserveAction, INeedInitialization
	{
		// ---------------------------------------------------------------------

		private Types.tObserverCallBack _Callback;

		// ---------------------------------------------------------------------

		internal VariableValueAttributeObserveAction2(UploadDownloadAction parent)
			: base(parent)
		{
			// ------------------
			_Callback = null;
		}

		// ---------------------------------------------------------------------

		protected sealed override void DoAction()
		{
			// Do not call the base.DoAction().
			// The mechanism of the AttributeValueObserverRegistration has been changed.

			try
			{
				// REMARK: From now on this callback can be distributed at any time.
				WaitCallbackEvent();
			}
			catch (Exception ex)
			{
				// Any exception during the wait becomes an error state with its text.
				SetErrorState(ex.ToString());
			}
		}

		// ---------------------------------------------------------------------

		public void DoInitAction()
		{
			// The answer may arrive before this action executes: its DoAction only waits for it.
			CreateCallbackEvent();
			// The same delegate instance is kept so that StopObserve in DoUninitAction gets the
			// one that was registered.
			_Callback = OnObserverCallback;

			try
			{
				// The event must exist before the observer starts, because the callback can come
				// at once.
				Manager.Host.SimpleObserve.StartObserve(AttributeId, Types.eOnOfflineIdx.Online, _Callback);
			}
			catch (Exception ex)
			{
				SetErrorState(ex.ToString());
			}
		}

		// ---------------------------------------------------------------------

		public void DoUninitAction()
		{
			try
			{
				// Needs the _Callback that DoInitAction set.
				Manager.Host.SimpleObserve.StopObserve(AttributeId, Types.eOnOfflineIdx.Online, _Callback);
			}
			catch (Exception ex)
			{
				SetErrorState(ex.ToString());
			}
		}

		// ---------------------------------------------------------------------
	}
}
