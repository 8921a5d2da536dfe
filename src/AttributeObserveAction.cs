/*
 * Defines an immutable snapshot of an observed attribute value with its flags, and an abstract
 * child action that watches one attribute of its parent's TLO until an end condition is met. The
 * constructor resolves the attribute index to an attribute id. DoAction registers
 * OnObserverCallback with the host's SimpleObserve for that id, blocks on the callback event, and
 * unregisters afterwards. Each callback stores the latest value, keeping the first one also as the
 * initial value, and re-evaluates the action state. When CheckEndObserveConditions holds, it calls
 * the subclass's ParseAttributeValue before releasing the waiting thread.
 */
using System;
using System.Runtime.CompilerServices;
using DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
  /// <summary>
  /// Value type pairing an attribute value with its attribute and parameter flags; equality
  /// compares all three, using the value object's own Equals.
  /// </summary>
  internal struct AttributeValue
  {
    private readonly IAttributeValueBase _Value;
    private readonly tAttributeFlags _AttributeFlags;
    private readonly tParamFlags _ParameterFlags;

    /// <summary>
    /// Default instance with a null value and zero flags, held until the first callback arrives.
    /// </summary>
    public static readonly AttributeValue Empty;

    public AttributeValue(IAttributeValueBase value, tAttributeFlags attributeFlags, tParamFlags parameterFlags)
    {
      _Value = value;
      _AttributeFlags = attributeFlags;
      _ParameterFlags = parameterFlags;
    }
    
    public IAttributeValueBase Value
    {
      get
      {
        return _Value;
      }
    }
    
    public tAttributeFlags AttributeFlags
    {
      get
      {
        return _AttributeFlags;
      }
    }
    
    public tParamFlags ParameterFlags
    {
      get
      {
        return _ParameterFlags;
      }
    }

    /// <summary>
    /// Returns the value's string form only when it is a single-value attribute; a null value or
    /// any other kind of value yields an empty string.
    /// </summary>
    public string GetValue4AuditTrail()
    {
      string value = string.Empty;
      if (_Value != null && _Value is IAttrValueSingleValueBase)
      {
        value = ((IAttrValueSingleValueBase) (_Value)).GetValueString();
      }
      return value;
    }

    public bool Equals(AttributeValue other)
    {
      // Static object.Equals handles a null value on either side; the enum flags are compared by
      // value.
      return Equals(other._Value, _Value) && Equals(other._AttributeFlags, _AttributeFlags) && Equals(other._ParameterFlags, _ParameterFlags);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) 
        return false;
      if (obj.GetType() != typeof (AttributeValue))
        return false;
      return Equals((AttributeValue) obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Combines the three fields with multiplier 397, and a null value contributes 0. Unchecked
        // lets the products wrap instead of throwing when overflow checking is enabled.
        int result = (_Value != null ? _Value.GetHashCode() : 0);
        result = (result*397) ^ _AttributeFlags.GetHashCode();
        result = (result*397) ^ _ParameterFlags.GetHashCode();
        return result;
      }
    }

    public static bool operator ==(AttributeValue left, AttributeValue right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(AttributeValue left, AttributeValue right)
    {
      return !left.Equals(right);
    }
  }

  /// <summary>
  /// Subclasses pick the attribute index and implement ParseAttributeValue to extract their result
  /// once observation ends.
  /// </summary>
  internal abstract class AttributeObserveAction : UploadDownloadAction
  {
    /// <summary>
    /// Subclasses' index lookups return this for TLO kinds they do not support, and the constructor
    /// turns it into an error state. _AttributeId keeps this value whenever no id is resolved.
    /// </summary>
    public const int InvalidAttributeIdx = -1;

    // Constant members
    private readonly string _ActionName;

    // Attribute initial attributes
    private readonly short _AttributeIdx;
    private readonly string _AttributeName;
    private readonly int _AttributeId;

    // Observer related...
    private int _ObserverCallbackCount;
    /// <summary>
    /// Latest value reported by the observer, written inside the synchronized callback.
    /// </summary>
    private AttributeValue _AttributeValue;
    /// <summary>
    /// First value reported, captured while the callback count is still zero.
    /// </summary>
    protected AttributeValue _AttributeValueInitial;

    /// <summary>
    /// The parent-copying base constructor has already set the parent's TLO identity and a Running
    /// state, so the id lookup below runs against the parent's TLO. A negative index or a lookup
    /// exception puts the action into Error. Execute then skips DoAction unless
    /// ContinueExecuteOnError is true.
    /// </summary>
    protected AttributeObserveAction(short attributeIdx, string attributeName, UploadDownloadAction parent) :
      base(parent)
    {
      // Init members
      _AttributeIdx = attributeIdx;
      _AttributeName = attributeName;
      _AttributeId = InvalidAttributeIdx;

      _ObserverCallbackCount = 0;
      _AttributeValue = AttributeValue.Empty;
      _AttributeValueInitial = AttributeValue.Empty;

      if (State == UploadDownloadActionState.Running)
      {
        try
        {
          if (attributeIdx < 0)
          {
            // Invalid attribute identifier
            SetErrorState(string.Format("Specified 'attributeIdx' is invalid. AttributeIdx={0}({1}), TLO Name={2}, TLO Kind={3}",
               attributeIdx, attributeName, this.TloName, this.TloKind));
          }
          else
          {
            // Get TLO attribute identifier
            _AttributeId = Manager.Host.AttributeTable.GetTLOAttributeId(TloId, attributeIdx);
          }
        }
        catch (Exception ex)
        {
          SetErrorState(string.Format("Failed to get TLO attribute identifier. AttributeIdx={0}({1}), TLO Name={2}, TLO Kind={3}, Exception={4}",
               attributeIdx, attributeName, this.TloName, this.TloKind, ex.ToString()));
        }
      }

      // Built after the lookup so it is set even when the constructor ends in an error state; it
      // labels the traces of both the action and its callbacks.
      _ActionName = string.Format("ObserveAttribute Idx={0}({1})", _AttributeIdx, _AttributeName);
    }

    public short AttributeIdx
    {
      get
      {
        return _AttributeIdx;
      }
    }
    public string AttributeName
    {
      get
      {
        return _AttributeName;
      }
    }
    public int AttributeId
    {
      get
      {
        return _AttributeId;
      }
    }

    /// <summary>
    /// Title, expected kind and action type come from the parent, so CheckEndObserveConditions sees
    /// the parent's upload or download direction.
    /// </summary>
    public sealed override string ProgressTitle
    {
      get
      {
        return this.Parent.ProgressTitle;
      }
    }

    public sealed override eTLOKind ExpectedTloKind
    {
      get
      {
        return this.Parent.ExpectedTloKind;
      }
    }

    public sealed override string ActionName
    {
      get
      {
        return _ActionName;
      }
    }

    public sealed override UploadDownloadActionType ActionType
    {
      get
      {
        return this.Parent.ActionType;
      }
    }

    public int ObserverCallbackCount
    {
      get
      {
        return _ObserverCallbackCount;
      }
    }

    public AttributeValue GetAttributeValue()
    {
      return _AttributeValue;
    }

    public AttributeValue GetAttributeValueInitial()
    {
      return _AttributeValueInitial;
    }

    public override void GenerateErrorReport(System.Text.StringBuilder report)
    {
      // Do nothing
    }

    // Don't call EnterActionScope directly
    protected sealed override void EnterActionScope()
    {
      
    }

    // Don't call ExitActionScope directly
    protected sealed override void ExitActionScope()
    {
      
    }

    /// <summary>
    /// Registers for online notifications on the resolved id and blocks until a callback sets the
    /// event, Cancel sets it, or the wait times out (Timeout state). StopObserve sits in a finally,
    /// so the registration is removed even if the wait throws. Any exception from either call
    /// becomes an Error state carrying the exception text instead of propagating.
    /// </summary>
    protected override void DoAction()
    {
      try
      {
        Manager.Host.SimpleObserve.StartObserve(_AttributeId, eOnOfflineIdx.Online, OnObserverCallback);
        try
        {
          WaitCallbackEvent();
        }
        finally
        {
          Manager.Host.SimpleObserve.StopObserve(_AttributeId, eOnOfflineIdx.Online, OnObserverCallback);
        }
      }
      catch (Exception ex)
      {
        SetErrorState(ex.ToString());
      }
    }

    /// <summary>
    /// Synchronized locks the instance, so overlapping notifications update the value, the initial
    /// value and the count one at a time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected void OnObserverCallback(IAttributeValueBase value, tAttributeFlags attributeFlags, tParamFlags paramFlags, int attributeId, eOnOfflineIdx access)
    {
      TraceActionCallbackBegin(_ActionName);

      _AttributeValue = new AttributeValue(value, attributeFlags, paramFlags);
      if (_ObserverCallbackCount == 0)
      {
        _AttributeValueInitial = _AttributeValue;
      }
      _ObserverCallbackCount++;

      // While UpdateState allows continuing, observation ends only when CheckEndObserveConditions
      // holds. If UpdateState reports the action has stopped, for example after a cancel or a
      // broken connection, the event is set anyway so DoAction stops waiting without parsing a
      // value.
      if (UpdateState())
      {
        if (CheckEndObserveConditions())
        {
          // Parsing happens before the event is set, so the thread returning from DoAction already
          // sees the parsed result.
          ParseAttributeValue();
          SetCallbackEvent();
        }
      }
      else
      {
        SetCallbackEvent();
      }

      TraceActionCallbackEnd(_ActionName);
    }

    protected abstract void ParseAttributeValue();

    /// <summary>
    /// For a download, the first callback ends observation. Otherwise observation continues while
    /// the latest value carries AttributeFlag_Valid and ends with the first callback whose flags
    /// lack it.
    /// </summary>
    protected virtual bool CheckEndObserveConditions()
    {
      AttributeValue attrValue = GetAttributeValue();
      bool endCondition = (ActionType == UploadDownloadActionType.DownloadToDevice) || ((attrValue.AttributeFlags & tAttributeFlags.AttributeFlag_Valid) != tAttributeFlags.AttributeFlag_Valid);
      return endCondition;
    }
  }
}
