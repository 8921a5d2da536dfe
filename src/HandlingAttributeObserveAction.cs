/*
 * Observes the handling attribute of a variable TLO and reduces it to two flags, read-only and
 * write-only, once observation ends. Only TLO_VARIABLE maps to a handling attribute index here.
 * For any other kind the base constructor receives InvalidAttributeIdx and the action starts in an
 * error state.
 */
using DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
  internal sealed class HandlingAttributeObserveAction : AttributeObserveAction
  {
    // Handling value
    private bool _IsReadOnly;
    private bool _IsWriteOnly;

    public HandlingAttributeObserveAction(UploadDownloadAction parent) :
      base(GetHandlingAttributeIdxByAction(parent), "HANDLING", parent)
    {
      _IsReadOnly = false;
      _IsWriteOnly = false;
    }
 
    public bool IsReadOnly
    {
      get
      {
        return _IsReadOnly;
      }
    }

    public bool IsWriteOnly
    {
      get
      {
        return _IsWriteOnly;
      }
    }

    protected override void ParseAttributeValue()
    {
      AttributeValue attrValue = GetAttributeValue();
      IAttrValueHandling attrHandling = (attrValue.Value) as IAttrValueHandling;
      if (attrHandling != null)
      {
        eHandling handling = attrHandling.GetValue();
        // A handling with both bits set counts as neither read-only nor write-only, as does one
        // with neither bit; for example, ReadOnly|WriteOnly leaves both properties false. A value
        // that is not a handling value leaves both at their false defaults.
        if ((handling & eHandling.eHandling_ReadOnly) == eHandling.eHandling_ReadOnly &&
            (handling & eHandling.eHandling_WriteOnly) == eHandling.eHandling_WriteOnly)
        {
          _IsReadOnly = false;
          _IsWriteOnly = false;
        }
        else if ((handling & eHandling.eHandling_WriteOnly) == eHandling.eHandling_WriteOnly)
        {
          _IsReadOnly = false;
          _IsWriteOnly = true;
        }
        else if ((handling & eHandling.eHandling_ReadOnly) == eHandling.eHandling_ReadOnly)
        {
          _IsReadOnly = true;
          _IsWriteOnly = false;
        }
        else
        {
          _IsReadOnly = false;
          _IsWriteOnly = false;
        }
      }
    }

    private static short GetHandlingAttributeIdxByAction(UploadDownloadAction action)
    {
      short attributeIdx = InvalidAttributeIdx;
      if (action != null)
      {
        switch (action.TloKind)
        {
          case eTLOKind.TLO_VARIABLE:
            attributeIdx = (short)eINFOAttribute.atrINFOHandling;
            break;
        }
      }
      return attributeIdx;
    }
  }
}
