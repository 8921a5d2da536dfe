/*
 * Observes the label attribute of a method, variable or menu TLO and exposes it as Label, falling
 * back to the TLO name when the observed label is empty. Cancel and abort are ignored and errors
 * do not stop it. UpdateLabel in the base action runs it as a child and copies Label into
 * TloLabel.
 */
using DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
  internal sealed class LabelAttributeObserveAction : AttributeObserveAction
  {
    // Label value
    private string _Label;

    public LabelAttributeObserveAction(UploadDownloadAction parent) :
      base(GetLabelAttributeIdxByAction(parent), "LABEL", parent)
    {
      _Label = null;
    }

    public string Label
    {
      get
      {
        return _Label;
      }
    }

    protected override bool CanCancel
    {
      get
      {
        // Ignore cancel
        return false;
      }
    }

    /// <summary>
    /// With this true, UpdateState always returns true, so the callback never takes its early-stop
    /// branch. Observation ends only when the end condition holds, the wait times out, or Cancel
    /// sets the event.
    /// </summary>
    protected override bool ContinueExecuteOnError
    {
      get
      {
        // Do not stop even if the action failes
        return true;
      }
    }

    protected override bool CanAbort
    {
      get
      {
        // Ignore abort
        return false;
      }
    }

    protected override void ParseAttributeValue()
    {
      AttributeValue attrValue = GetAttributeValue();
      // Attributes that are not single-value also yield an empty string here and so fall back to
      // the TLO name. Label stays null only if this method never runs.
      _Label = attrValue.GetValue4AuditTrail();
      if (_Label == null || _Label == string.Empty)
      {
        _Label = this.TloName;
      }
    }

    private static short GetLabelAttributeIdxByAction(UploadDownloadAction action)
    {
      short attributeIdx = InvalidAttributeIdx;
      if (action != null)
      {
        switch (action.TloKind)
        {
          case eTLOKind.TLO_METHOD:
            attributeIdx = (short)eFUNCAttribute.atrFUNCLabel;
            break;
          case eTLOKind.TLO_VARIABLE:
            attributeIdx = (short)eINFOAttribute.atrINFOLabel;
            break;
          case eTLOKind.TLO_MENU:
            attributeIdx = (short)eMENUAttribute.atrMENULabel;
            break;
        }
      }
      return attributeIdx;
    }
  }
}
