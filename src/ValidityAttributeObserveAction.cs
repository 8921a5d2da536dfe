/*
 * Observes a TLO's validity attribute and exposes it as a boolean. The attribute index comes from
 * the parent's TLO kind. IsValid stays false until a boolean value has been parsed.
 */
using CoDIA.Infrastructure.Logging;
using Types = DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
	// ========================================================================

	internal sealed class ValidityAttributeObserveAction : AttributeObserveAction
	{
		// -------------------------------------------------------------------------

		private bool _IsValid;

		// -------------------------------------------------------------------------

		public ValidityAttributeObserveAction(UploadDownloadAction parent)
			: base(
			GetValidityAttributeIdxByAction(parent), VALIDITY, parent)
		{
			// -------------------------
			_IsValid = false;
		}

		// -------------------------------------------------------------------------

		public bool IsValid
		{
			get
			{
				return _IsValid;
			}
		}

		// -------------------------------------------------------------------------

		protected override void ParseAttributeValue()
		{
			AttributeValue av = GetAttributeValue();

			// A missing or non-boolean value leaves IsValid false.
			Types.IAttrValueBoolean vb = av.Value as Types.IAttrValueBoolean;
			if (vb != null)
			{
				_IsValid = vb.GetValue();
			}
		}

		// -------------------------------------------------------------------------

		private static short GetValidityAttributeIdxByAction(UploadDownloadAction action)
		{
			// -------------------------
			short idx = InvalidAttributeIdx;

			if (action != null)
			{
				switch (action.TloKind)
				{
					// Menus, methods and variables all map to index 3. A null parent or any other
					// kind keeps InvalidAttributeIdx.
					case Types.eTLOKind.TLO_MENU: idx = 3; break;
					case Types.eTLOKind.TLO_METHOD: idx = 3; break;
					case Types.eTLOKind.TLO_VARIABLE: idx = 3; break;
				}
			}
			return idx;
		}

		// -------------------------------------------------------------------------
	}
}
