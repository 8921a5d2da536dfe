/*
 * Base class for a tree of upload/download actions over a TLO. A root action resolves its TLO id
 * and kind from the host's attribute table, while child actions either do the same for their own
 * TLO or copy the parent's identity. Execute runs EnterActionScope, DoAction and ExitActionScope
 * in that order, mapping each to a slice of the caller's progress interval. Before each stage,
 * UpdateState checks whether a cancel, a broken connection or the parent's failure should stop it.
 * Asynchronous work waits on a per-execution ManualResetEvent that callbacks and Cancel set, and
 * an error counter is shared across the tree.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using CoDIA.Infrastructure.DesignByContract;
using CoDIA.Infrastructure.Logging;
using DeviceDriverAccess.Types;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
  internal abstract class UploadDownloadAction
  {
    /// <summary>
    /// Callback wait limit in milliseconds (100 seconds), used by WaitCallbackEvent.
    /// </summary>
    public const int Timeout = 100000;
    public const string ProgressTitleUpload = "[Upload-from-device]";
    public const string ProgressTitleDownload = "[Download-to-device]";

    public const string DefaultCommunicationErrorMessage = "[Communication-error-occurred]";

    // Attribute names
    public const string VALIDITY = "VALIDITY";
    public const string VARIABLE_VALUE = "VARIABLE_VALUE";
    public const string METHOD_EXECUTE = "METHOD_EXECUTE";

    /// <summary>
    /// Stage boundaries within an action's progress interval: 0–10 for EnterActionScope, 10–90 for
    /// DoAction and 90–100 for ExitActionScope.
    /// </summary>
    public struct ProgressPercent
    {
      public const int Zero = 0;
      public const int Ten = 10;
      public const int Ninety = 90;
      public const int Hundred = 100;
    }

    // Members
    private readonly UploadDownloadManager _Manager;
    private readonly UploadDownloadAction _Parent;

    // The error counter is attached to root action object only
    private readonly Counter _ErrorCounter;
    /// <summary>
    /// The root creates one counter and both child constructors adopt the parent's, so OnProgress
    /// shows the error total for the whole tree. Interlocked keeps increments from concurrent
    /// callbacks from being lost.
    /// </summary>
    private class Counter
    {
      private int _Value = 0;
      public void Increment()
      {
        Interlocked.Increment(ref _Value);
      }
      public int Value
      {
        get
        {
          return _Value;
        }
      }
    }

    // TLO initial attributes
    private readonly short _TloId;
    private readonly string _TloName;
    private readonly eTLOKind _TloKind;
    private string _TloLabel;

    // The execution state
    private volatile UploadDownloadActionState _State;
    // The cancellation flag
    private volatile bool _CancelRequested;

    // Signals the action callback event
    private ManualResetEvent _CallbackEvent;
    /// <summary>
    /// Set when a callback's begin trace was logged as handled, so the matching end trace is logged
    /// the same way.
    /// </summary>
    private bool _CallbackBeginTraced;

    // The error description
    internal string _ErrorMessage;

    // Progress interval
    private double _ActionProgressPercentMin;
    /// <summary>
    /// Absolute progress range of the current stage; OnProgress maps its 0–100 input into this
    /// range.
    /// </summary>
    private double _ActionProgressPercentMax;

    // Child actions
    private ArrayList _ChildActions;
    /// <summary>
    /// Child currently running, read by Cancel so that a cancel reaches the deepest running action.
    /// </summary>
    private UploadDownloadAction _ExecutingChildAction;

    // Has entity childs
    private bool _HasEntityChilds;

    /********************************************************
     * COMMON CONSTRUCTOR(S)                                *
     ********************************************************/
    protected UploadDownloadAction(string tloName, UploadDownloadManager manager)
    {
      // The state starts as Running before the lookups so that SetErrorState below takes effect,
      // because SetState ignores ordinary changes once an action has left Running.
      DbC.RequireParameterNotNull(this, manager);

      _Manager = manager;
      _Parent = null;
      _ErrorCounter = new Counter();

      _CancelRequested = false;
      _CallbackEvent = null;
      _CallbackBeginTraced = false;

      _ChildActions = new ArrayList();
      _ExecutingChildAction = null;

      _HasEntityChilds = false;

      _ActionProgressPercentMin = 0;
      _ActionProgressPercentMax = 100;

      _TloName = tloName;
      _TloLabel = tloName;
      _TloId = 0;
      _TloKind = eTLOKind.undefined;
      _State = UploadDownloadActionState.Running;
      _ErrorMessage = null;

      try
      {
        if (tloName == null || tloName == String.Empty)
        {
          // Invalid parameter
          SetErrorState("The specified 'tloName' is null or an empty string");
        }
        else
        {
          // Get TLO id
          _TloId = manager.Host.AttributeTable.GetTLOId(tloName);
          // A TLO id of 0 is treated as not found.
          if (_TloId == 0)
          {
            // Failed to find TLO
            SetErrorState(String.Format("Failed to get tloId of the specified 'tloName'='{0}'.", tloName));
          }
          else
          {
            // Check TLO kind
            _TloKind = manager.Host.AttributeTable.GetTLOKind(_TloId);
            // ExpectedTloKind is abstract and is called here inside the base constructor. A
            // derived implementation therefore runs before the derived constructor body and cannot
            // rely on fields that body sets.
            CheckTloKind();
          }
        }
      }
      catch (Exception ex)
      {
        SetErrorState(String.Format("Failed to get TLO information of the specified 'tloName'='{0}'. Exception={1}", tloName, ex.ToString()));
      }
    }

    protected UploadDownloadAction(string tloName, UploadDownloadManager manager, UploadDownloadAction parent) :
      this(tloName, manager)
    {
      // Runs after the chained constructor, replacing its fresh counter with the parent's so that
      // errors count toward the tree total.
      DbC.RequireParameterNotNull(this, parent);
      _Parent = parent;
      _ErrorCounter = parent._ErrorCounter;
    }

    /// <summary>
    /// Child action on the same TLO. Identity, progress range and the cancel flag are copied from
    /// the parent instead of looked up, so no error state is set here. The copied flag is a
    /// snapshot; later cancels reach this action because IsCancelRequested walks up to the parent.
    /// </summary>
    protected UploadDownloadAction(UploadDownloadAction parent)
    {
      DbC.RequireParameterNotNull(this, parent);

      _Manager = parent._Manager;

      _Parent = parent;
      _ErrorCounter = parent._ErrorCounter;

      _TloId = parent._TloId;
      _TloName = parent._TloName;
      _TloLabel = parent._TloLabel;
      _TloKind = parent._TloKind;

      _CancelRequested = parent._CancelRequested;

      _State = UploadDownloadActionState.Running;
      _CallbackEvent = null;
      _CallbackBeginTraced = false;

      _ChildActions = new ArrayList();
      _ExecutingChildAction = null;

      _HasEntityChilds = false;

      _ErrorMessage = null;

      _ActionProgressPercentMin = parent._ActionProgressPercentMin;
      _ActionProgressPercentMax = parent._ActionProgressPercentMax;
    }

    /********************************************************
       * ABSTRACT METHODS                                   *
       ********************************************************/
    public abstract string ActionName { get; }
    public abstract UploadDownloadActionType ActionType { get; }
    public abstract string ProgressTitle { get; }
    public abstract eTLOKind ExpectedTloKind { get; }
    public abstract void GenerateErrorReport(StringBuilder report);

    /// <summary>
    /// Execute runs these in the order enter, action, exit. ExitActionScope runs whenever DoAction
    /// was started, even if it throws, but none of them runs once UpdateState says the action has
    /// stopped.
    /// </summary>
    protected abstract void EnterActionScope();
    protected abstract void DoAction();
    protected abstract void ExitActionScope();

    /********************************************************
     * PUBLIC METHODS                                       *
     ********************************************************/
    public short TloId
    {
      get
      {
        return _TloId;
      }
    }
    public string TloName
    {
      get
      {
        return _TloName;
      }
    }

    public string TloLabel
    {
      get
      {
        return _TloLabel;
      }
    }

    public eTLOKind TloKind
    {
      get
      {
        return _TloKind;
      }
    }

    public UploadDownloadAction Parent
    {
      get
      {
        return _Parent;
      }
    }

    /// <summary>
    /// Returns the live list, not a copy; it grows as children are executed.
    /// </summary>
    public IList GetChildActions()
    {
      return _ChildActions;
    }

    public bool HasEntityChilds
    {
      get
      {
        return _HasEntityChilds;
      }
    }
    
    public UploadDownloadActionState State
    {
      get
      {
        return _State;
      }
    }

    public string ErrorMessage
    {
      get
      {
        return _ErrorMessage;
      }
    }

    public bool AnyErrorMessage
    {
      get
      {
        return (_ErrorMessage != null && _ErrorMessage != String.Empty);
      }
    }

    /// <summary>
    /// Cancel action
    /// </summary>
    public void Cancel()
    {
      // The flag is set before the child is cancelled and the event is set, so a waiter woken here
      // already sees the cancel in UpdateState. Reading _ExecutingChildAction once into a local
      // keeps the null check and the call on the same instance.
      _CancelRequested = true;

      // Cancel executing child action
      UploadDownloadAction childAction = _ExecutingChildAction;
      if (childAction != null)
      {
        childAction.Cancel();
      }

      // Signal callback event
      SetCallbackEvent();
    }

    /// <summary>
    /// Check if the cancellation was requested
    /// </summary>
    public bool IsCancelRequested
    {
      get
      {
        // Walks up the parent chain, so cancelling any ancestor cancels all of its descendants.
        return _CancelRequested || (_Parent != null && _Parent.IsCancelRequested);
      }
    }

    /// <summary>
    /// Execute
    /// </summary>
    public void Execute()
    {
      Execute(ProgressPercent.Zero, ProgressPercent.Hundred);
    }

    protected void CreateCallbackEvent()
    {
      // Created at most once per execution. Execute closes it and resets the field to null in its
      // finally; after that, SetCallbackEvent does nothing and IsCallbackEventSignaled returns
      // true.
      if (_CallbackEvent == null)
      {
        _CallbackEvent = new ManualResetEvent(false);
      }
    }

    /// <summary>
    /// Execute
    /// </summary>
    public virtual void Execute(double progressPercentMin, double progressPercentMax)
    {
      TraceActionBegin(ActionName);
      CreateCallbackEvent();

      try
      {
        // If the parent has already failed, this action takes over that state and, unless it
        // continues on error, skips all three stages. With no parent, only cancel and connection
        // are checked.
        if (UpdateState(_Parent))
        {
          // Update executing action tracking
          UpdateExecutingAction();

          // For Execute(20, 60), EnterActionScope reports within 20–24, DoAction within 24–56 and
          // ExitActionScope within 56–60.
          _ActionProgressPercentMin = CalcProgressPercent(progressPercentMin, progressPercentMax, ProgressPercent.Zero);
          _ActionProgressPercentMax = CalcProgressPercent(progressPercentMin, progressPercentMax, ProgressPercent.Ten);
          EnterActionScope();

          // Checked again after EnterActionScope, which may itself have set a failure state or
          // coincided with a cancel.
          if (UpdateState())
          {
            _ActionProgressPercentMin = CalcProgressPercent(progressPercentMin, progressPercentMax, ProgressPercent.Ten);
            _ActionProgressPercentMax = CalcProgressPercent(progressPercentMin, progressPercentMax, ProgressPercent.Ninety);
            try
            {
              DoAction();
            }
            finally
            {
              _ActionProgressPercentMin = CalcProgressPercent(progressPercentMin, progressPercentMax, ProgressPercent.Ninety);
              _ActionProgressPercentMax = CalcProgressPercent(progressPercentMin, progressPercentMax, ProgressPercent.Hundred);
              ExitActionScope();
            }
          }
        }

        // If the action is still running, then assume it was successful.
        if (State == UploadDownloadActionState.Running)
        {
          SetState(UploadDownloadActionState.Success);
        }
      }
      finally
      {
        // Runs even when a stage throws, so the event is always released.
        _CallbackEvent.Close();
        _CallbackEvent = null;

        TraceActionEnd(ActionName);
      }
    }

    internal void UpdateExecutingAction()
    {
      // Records this action as the manager's executing action. ExecuteChildAction calls it again
      // after a child finishes, so the record points back to the parent.
      _Manager._ExecutingAction = this;
    }

    public virtual void TrackErrorMessage(string errorMessage)
    {
      LogDevelop.NotImplementedPass(this, "The error messages tracking is not supported.");
    }

    public string Dict(string key)
    {
      return _Manager.Dict(key);
    }
    public string Dict(UploadDownloadActionState state)
    {
      return Dict(UploadDownloadActionStateMap.ToDictionaryKey(state));
    }

    /// <summary>
    /// Returns this action's own message if there is one. Otherwise it returns the first non-empty
    /// message found depth-first among the children, in the order they were added, or null if there
    /// is none.
    /// </summary>
    public string GetErrorMessageWithChildren()
    {
      string errorMessage = null;
      if (AnyErrorMessage)
      {
        errorMessage = ErrorMessage;
      }
      else
      {
        foreach (UploadDownloadAction child in _ChildActions)
        {
          string childErrorMessage = child.GetErrorMessageWithChildren();
          if (childErrorMessage != null && childErrorMessage != string.Empty)
          {
            errorMessage = childErrorMessage;
            break;
          }
        }
      }
      return errorMessage;
    }
    /********************************************************
     * PROTECTED/INTERNAL METHODS                           *
     ********************************************************/
    protected UploadDownloadManager Manager
    {
      get
      {
        return _Manager;
      }
    }

    protected void SetCallbackEvent()
    {
      // Reading the field once keeps the null check and Set on the same instance even if Execute
      // resets the field concurrently.
      ManualResetEvent callbackEvent = _CallbackEvent;
      if (callbackEvent != null)
      {
        callbackEvent.Set();
      }
    }

    /// <summary>
    /// Adds a non-null child to the list and sets HasEntityChilds when the child works on a
    /// different TLO id. Passing null clears the executing child without touching the list.
    /// </summary>
    protected void SetExecutingChildAction(UploadDownloadAction child)
    {
      if (child != null)
      {
        // Add as child!
        _ChildActions.Add(child);

        if (child.TloId != this.TloId)
        {
          _HasEntityChilds = true;
        }
      }
      _ExecutingChildAction = child;
    }

    protected void ExecuteChildAction(UploadDownloadAction child)
    {
      DbC.RequireParameterNotNull(this, child);

      SetExecutingChildAction(child);

      // Execute the child
      child.Execute();
      // Recover executing action tracking
      this.UpdateExecutingAction();
    }

    protected void ExecuteChildAction(UploadDownloadAction child, double progressPercentMin, double progressPercentMax)
    {
      DbC.RequireParameterNotNull(this, child);

      SetExecutingChildAction(child);

      // Execute the child
      child.Execute(progressPercentMin, progressPercentMax);
      // The child action set the executing action to its parent. Don't recover the executing action.
    }

    protected virtual void WaitCallbackEvent()
    {
      ManualResetEvent callbackEvent = _CallbackEvent;
      // Outside an execution the event is null and this returns at once. Otherwise, if neither a
      // callback nor Cancel sets the event within Timeout, the state becomes Timeout, which
      // SetState applies only while still Running.
      if (callbackEvent != null && !callbackEvent.WaitOne(Timeout, false))
      {
        SetState(UploadDownloadActionState.Timeout);
      }
    }
    protected void WaitCallbackEventWithoutTimeout()
    {
      ManualResetEvent callbackEvent = _CallbackEvent;
      if (callbackEvent != null)
      {
        callbackEvent.WaitOne();
      }
    }
    protected bool IsCallbackEventSignaled()
    {
      // Defaults to true when there is no event, so callbacks arriving outside an execution count
      // as already handled; WaitOne(0) polls without blocking.
      bool signaled = true;

      ManualResetEvent callbackEvent = _CallbackEvent;
      if (callbackEvent != null)
      {
        signaled = callbackEvent.WaitOne(0, false);
      }

      return signaled;
    }

    protected virtual bool CanCancel
    {
      get
      {
        return true;
      }
    }

    protected virtual bool CanAbort
    {
      get
      {
        return true;
      }
    }

    protected virtual bool ContinueExecuteOnError
    {
      get
      {
        return false;
      }
    }

    protected bool UpdateState()
    {
      return UpdateState(null);
    }

    protected bool UpdateState(UploadDownloadAction action)
    {

      DbC.Require(this, action != this, "The 'action' instance shall be different from the current action instance.");

      // Check for cancel
      if (CanCancel && IsCancelRequested)
      {
        // Both checks run even if the first already changed the state. SetState keeps the first
        // terminal state, except that Abort during a broken connection overrides it.
        SetState(UploadDownloadActionState.Cancel);
      }
      // Check for abort
      if (CanAbort && _Manager.Host.IsConnectionBroken)
      {
        SetState(UploadDownloadActionState.Abort);
      }

      if (action != null)
      {
        // Check action state
        if (action.State != UploadDownloadActionState.Success)
        {
          // The other action's final state is copied only when it is not Running and this action
          // does not continue on error. A Cancel or Abort is not copied into an action that
          // ignores cancel or abort: if the parent ended in Cancel and CanCancel is false here,
          // this action stays Running.
          if (action.State != UploadDownloadActionState.Running && !ContinueExecuteOnError)
          {
            if ((CanCancel || action.State != UploadDownloadActionState.Cancel) && (CanAbort || action.State != UploadDownloadActionState.Abort))
            {
              SetState(action.State);
            }
          }
        }
      }

      // True means the caller may go on: the action is still running, it is a menu download that
      // was aborted or cancelled, or it continues on error.
      return (_State == UploadDownloadActionState.Running) || MenuDownloadContinueCondition() || ContinueExecuteOnError;
    }


    // The condition for menu downloading in some cases.
    private bool MenuDownloadContinueCondition()
    {
      // Only menu downloads continue after Abort or Cancel; any other state stops them as usual.
      bool continueCondition = false; 
      if (_TloKind == eTLOKind.TLO_MENU && ActionType == UploadDownloadActionType.DownloadToDevice)
      {
        continueCondition = (_State == UploadDownloadActionState.Abort || _State == UploadDownloadActionState.Cancel);
      }
     return continueCondition;
    }

    protected void SetState(UploadDownloadActionState state)
    {
      SetState(state, null);
    }
    protected void SetAbortState(string error)
    {
      SetState(UploadDownloadActionState.Abort, error);
    }
    protected void SetMethodAbortState()
    {
      SetState(UploadDownloadActionState.MethodAbort, null);
    }
    protected void SetErrorState(string error)
    {
      SetState(UploadDownloadActionState.Error, error);
    }
    protected void SetSuccessState(string error)
    {
      SetState(UploadDownloadActionState.Success, error);
    }

    protected void OnProgress(double percent)
    {
      // Create progress message
      string message;
      // The count comes from the tree-wide counter, so a child's progress message shows the errors
      // of the whole run; the dictionary format receives the title first, then the count.
      if (_ErrorCounter.Value > 0)
      {
        message = String.Format(Dict("[UploadDownlad-ProgressFormat]"), this.ProgressTitle, _ErrorCounter.Value);
      }
      else
      {
        message = this.ProgressTitle;
      }

      OnProgressInternal(message, percent);
    }

    /// <summary>
    /// The base action never increments the shared counter; only subclasses that override this to
    /// return true do.
    /// </summary>
    protected virtual bool CanUpdateErrorCounter
    {
      get
      {
        return false;
      }
    }

    protected void CalcItemProgressPercentInterval(double currProgressPercent, double proItemProgressPercent, out double itemProgressPercentMin, out double itemProgressPercentMax)
    {
      // Maps an item's slice [curr - size, curr] of 0–100 into the current stage's range. For
      // example, stage 24–56, curr 50 and size 25 give 32 to 40.
      itemProgressPercentMin = CalcProgressPercent(_ActionProgressPercentMin, _ActionProgressPercentMax, currProgressPercent - proItemProgressPercent);
      itemProgressPercentMax = CalcProgressPercent(_ActionProgressPercentMin, _ActionProgressPercentMax, currProgressPercent);
    }

    protected void TraceActionCallbackBegin(string actionDescription)
    {
      // A callback arriving after the event is already set, or outside an execution, is logged as
      // ignored at verbose level; only handled callbacks get a trace-level begin/end pair.
      if (!IsCallbackEventSignaled())
      {
        _CallbackBeginTraced = true;
        Log.Trace(this, String.Format("{0} - [CALLBACK] Begin: TLO Name={1}, Kind={2}", actionDescription, this.TloName, this.TloKind));
      }
      else
      {
        Log.Verbose(this, String.Format("{0} - [CALLBACK][IGNORED] Begin: TLO Name={1}, Kind={2}", actionDescription, this.TloName, this.TloKind));
      }
    }
    protected void TraceActionCallbackEnd(string actionDescription)
    {
      if (_CallbackBeginTraced)
      {
        _CallbackBeginTraced = false;
        Log.Trace(this, String.Format("{0} - [CALLBACK] End: TLO Name={1}, Kind={2}", actionDescription, this.TloName, this.TloKind));
      }
      else
      {
        Log.Verbose(this, String.Format("{0} - [CALLBACK][IGNORED] End: TLO Name={1}, Kind={2}", actionDescription, this.TloName, this.TloKind));
      }
    }

    protected string GetCommunicationErrorMessage()
    {
      string errorMessage = null;
      bool useDefaultErrorMessage = true;

      // If the new child already carries an error message after construction, it is not executed
      // and the default text is used. It joins this action's children only when it is executed.
      AnyMenuItemGetLastErrorAction getLastErrorAction = new AnyMenuItemGetLastErrorAction(this.Manager, this);
      if (!getLastErrorAction.AnyErrorMessage)
      {
        ExecuteChildAction(getLastErrorAction);

        // Whatever final state the child reaches, its error message, if present, becomes the
        // result; otherwise the dictionary's default communication error text is returned.
        if (getLastErrorAction.AnyErrorMessage)
        {
          errorMessage = getLastErrorAction.ErrorMessage;
          useDefaultErrorMessage = false;
        }
      }
      
      if (useDefaultErrorMessage)
      {
        errorMessage = Dict(UploadDownloadAction.DefaultCommunicationErrorMessage);
      }

      return errorMessage;
    }

    protected void UpdateLabel()
    {
      // Runs a label observation as a child of this action and copies its Label into TloLabel, so
      // TloLabel becomes null if the observation never parsed a value.
      LabelAttributeObserveAction getLabelAction = new LabelAttributeObserveAction(this);
      ExecuteChildAction(getLabelAction);
      _TloLabel = getLabelAction.Label;
    }

    private void CheckTloKind()
    {
      // Only the name-based constructor calls this; the parent-copying constructor skips the
      // check.
      if (ExpectedTloKind != _TloKind)
      {
        SetErrorState(String.Format("The specified TLO is of unexpected kind. TLO Name='{0}'; TLO Kind='{1}'; Expected Kind='{2}'",
          _TloName, _TloKind, ExpectedTloKind));
      }
    }

    private double CalcProgressPercent(double min, double max, double value)
    {
      // Linear map of a 0–100 value into [min, max]: CalcProgressPercent(20, 60, 10) = 10 * 40 /
      // 100 + 20 = 24.
      return ((value * (max - min) / 100) + min);
    }

    private void OnProgressInternal(string message, double percent)
    {
      // Calculate progress percent
      percent = CalcProgressPercent(_ActionProgressPercentMin, _ActionProgressPercentMax, percent);
      // Rounded up, so 23.2 becomes 24 and any progress past a whole percent is reported.
      int percentInt = (int)Math.Ceiling(percent);

      Log.Trace(this, String.Format("OnProgress: {0}% - {1}", percentInt, message));
      _Manager.Host.SendProgressMessage(message, percentInt);
    }

    private void SetState(UploadDownloadActionState state, string errorDescription)
    {
      // Running is only the initial state; nothing may move an action back into it.
      DbC.Require(this, state != UploadDownloadActionState.Running, "The action state cannot be set to Running manually.");

      // Set state
      if (_State == UploadDownloadActionState.Running)
      {
        // Only the first transition out of Running applies here. The shared counter grows at most
        // once per action, for that first non-Success state, and only when CanUpdateErrorCounter
        // is true.
        _State = state;

        if (CanUpdateErrorCounter && state != UploadDownloadActionState.Success)
        {
          _ErrorCounter.Increment();
        }
      }
      else if (_Manager.Host.IsConnectionBroken && state == UploadDownloadActionState.Abort)
      {
        // Force abort state
        _State = UploadDownloadActionState.Abort;
      }
      else if (_State != state && _State != UploadDownloadActionState.Abort && state != UploadDownloadActionState.Cancel)
      {
        // Reached only for other differing states: a repeat of the current state, any change away
        // from Abort, and any request for Cancel are dropped without this warning.
        string message = String.Format("The action is already finished. Ignore state change from '{0}' to '{1}'.", _State, state);
        Log.Warn(this, message);
      }

      // Add error description
      if (errorDescription != null && errorDescription != string.Empty)
      {
        // The first non-empty description is kept whether or not the state changed above. A later
        // one is dropped silently when it equals the stored text or ends it (stored "X failed:
        // timeout", new "timeout"), and otherwise with a warning.
        if (!AnyErrorMessage)
        {
          _ErrorMessage = errorDescription;
        }
        else if (_ErrorMessage != errorDescription && !_ErrorMessage.EndsWith(errorDescription))
        {
          string message = String.Format("The action's error message is already set. Ignore nested error description: {0}", errorDescription);
          Log.Warn(this, message);
        }
      }
    }

    private void TraceActionBegin(string actionDescription)
    {
      Log.Trace(this, String.Format("{0} - Begin: TLO Name={1}, Kind={2}",
        actionDescription, this.TloName, this.TloKind));
    }
    private void TraceActionEnd(string actionDescription)
    {
      UploadDownloadActionState endState = _State;
      if (endState == UploadDownloadActionState.Success)
      {
        // A Success that still carries a message, for example one set through SetSuccessState, is
        // logged at info level as ignored in addition to the normal trace.
        if (AnyErrorMessage)
        {
          Log.Info(this, String.Format("{0} - End [{1}][IGNORED]: TLO Name={2}, Kind={3}, IgnoreCondition={4}",
            actionDescription, endState, this.TloName, this.TloKind, this.ErrorMessage));
        }

        Log.Trace(this, String.Format("{0} - End [{1}]: TLO Name={2}, Kind={3}",
          actionDescription, endState, this.TloName, this.TloKind));
      }
      else
      {
        if (AnyErrorMessage)
        {
          Log.Error(this, String.Format("{0} - End [{1}]: TLO Name={2}, Kind={3}, Error={4}",
            actionDescription, endState, this.TloName, this.TloKind, this.ErrorMessage));
        }
        else
        {
          Log.Error(this, String.Format("{0} - End [{1}]: TLO Name={2}, Kind={3}",
            actionDescription, endState, this.TloName, this.TloKind));
        }
      }
    }
  }
}
