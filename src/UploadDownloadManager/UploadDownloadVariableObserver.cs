/*
 * Runs a blocking upload check for one device item in three steps: it reads the item's validity,
 * then its handling, then observes its value until the device confirms it. Each step starts an
 * offline observation, blocks in WaitHandle.WaitAny on an event array with
 * UploadDownloadManager.ACTION_TIMEOUT, and then stops the observation. Driver callbacks translate
 * notifications into auto-reset events, and the waiting thread turns the signaled index back into
 * an enum. One abort event sits at index 0 of all three arrays, so CancelAction unblocks whichever
 * wait is running, and _actionCanceled makes later calls and callbacks return early.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using DeviceDriverAccess;
using CoDIA.Infrastructure.DesignByContract;
using CoDIA.Infrastructure.Logging;

namespace ZenbeFen.DeviceDriver.UploadDownload
{
  internal class UploadDownloadVariableObserver : IDisposable
  {
    /// <summary>
    /// Positions in _actionFinishedEvents; enWaitHandleTimeout equals WaitHandle.WaitTimeout (258),
    /// so the int returned by WaitAny can be cast straight to this enum and switched on, and
    /// numEvents (3) matches the array length.
    /// </summary>
    enum enActionFinishedArrayIdx
    {
      enAbortedByUser = 0,
      enFinished_Success,
      enFinished_Error,
      numEvents,

      enWaitHandleTimeout = System.Threading.WaitHandle.WaitTimeout,
    }
    /// <summary>
    /// Positions in _variableHandlingEvents, laid out the same way as the other index enums, with
    /// four wait slots.
    /// </summary>
    enum enHandlingArrayIdx
    {
      enAbortedByUser = 0,
      enHandling_ReadOnly,
      enHandling_WriteOnly,
      enHandling_ReadWrite,
      numEvents,

      enWaitHandleTimeout = System.Threading.WaitHandle.WaitTimeout,
    }
    /// <summary>
    /// Positions in _variableValidityEvents; the abort event takes slot 0 here just as in the other
    /// two arrays.
    /// </summary>
    enum enValidityArrayIdx
    {
      enAbortedByUser = 0,
      enValidity_True,
      enValidity_False,
      numEvents,

      enWaitHandleTimeout = System.Threading.WaitHandle.WaitTimeout,
    }

    /// <summary>
    /// Result of UploadVariable, built from the wait outcome or from which pre-check failed.
    /// </summary>
    internal enum enVarUpdateFinished
    {
      enAborted = 0,
      enSuccess,
      enError,
      enInvalid,
      enHandlingWriteOnly,
      enHandlingReadOnly,
      enTimeout,
    } 

    /// <summary>
    /// Set confirmation flag that signals an accepted value.
    /// </summary>
    private const Types.tParamFlags SetConfirmationAccepted = (Types.tParamFlags)0x40000;

    /// <summary>
    /// Supplies the host's attribute table, observer service and connection state used by every
    /// step.
    /// </summary>
    private readonly UploadDownloadManager _Manager;

    /// <summary>
    /// When true, the validity and handling callbacks signal for any notification; UploadVariable
    /// clears it, so they then signal only when the On attribute flag is absent.
    /// </summary>
    private bool _downloadActive;

    /// <summary>
    /// Set by CancelAction and DisposeData; no member of this class clears it, so once set
    /// UploadVariable always returns enAborted and all callbacks ignore notifications.
    /// </summary>
    private bool _actionCanceled;

    private AutoResetEvent _variableValidity_True;
    private AutoResetEvent _variableValidity_False;
    /// <summary>
    /// Wait array for IsItemValid, indexed by enValidityArrayIdx.
    /// </summary>
    private WaitHandle[] _variableValidityEvents;

    private AutoResetEvent _variableHandling_ReadOnly;
    private AutoResetEvent _variableHandling_WriteOnly;
    private AutoResetEvent _variableHandling_ReadWrite;
    /// <summary>
    /// Wait array shared by both handling checks, indexed by enHandlingArrayIdx.
    /// </summary>
    private WaitHandle[] _variableHandlingEvents;

    /// <summary>
    /// Submitted Validity of variable acknowledged
    /// </summary>
    private AutoResetEvent _actionFinished_Success;
    /// <summary>
    /// Submitted Validity of variable acknowledged
    /// </summary>
    private AutoResetEvent _actionFinished_Error;
    /// <summary>
    /// Wait array for the value confirmation in UploadVariable, indexed by
    /// enActionFinishedArrayIdx.
    /// </summary>
    private WaitHandle[] _actionFinishedEvents;

    /// <summary>
    /// Action was aborted by user.
    /// </summary>
    private AutoResetEvent _actionAbortedByUser;

    /// <summary>
    /// Creates every event unsignaled and places each into its array at the slot named by the
    /// matching index enum; the slot order must match the enums because WaitAny results are cast
    /// back to them.
    /// </summary>
    internal UploadDownloadVariableObserver(UploadDownloadManager manager)
    {
      DbC.RequireParameterNotNull(this, manager);

      _Manager = manager;

      _actionCanceled = false;

      // Created first because this single event is placed into all three arrays, so one Set
      // reaches whichever wait is in progress.
      this._actionAbortedByUser = new AutoResetEvent(false);

      // Events for communicating with controller observer
      //   Validity
      this._variableValidity_True = new AutoResetEvent(false);
      this._variableValidity_False = new AutoResetEvent(false);
      // Length 3 equals enValidityArrayIdx.numEvents.
      this._variableValidityEvents = new WaitHandle[3];
      this._variableValidityEvents[(int)enValidityArrayIdx.enAbortedByUser] = this._actionAbortedByUser;
      this._variableValidityEvents[(int)enValidityArrayIdx.enValidity_True] = this._variableValidity_True;
      this._variableValidityEvents[(int)enValidityArrayIdx.enValidity_False] = this._variableValidity_False;

      //   Handling
      this._variableHandling_ReadOnly = new AutoResetEvent(false);
      this._variableHandling_WriteOnly = new AutoResetEvent(false);
      this._variableHandling_ReadWrite = new AutoResetEvent(false);
      // Length 4 equals enHandlingArrayIdx.numEvents.
      this._variableHandlingEvents = new WaitHandle[4];
      this._variableHandlingEvents[(int)enHandlingArrayIdx.enAbortedByUser] = this._actionAbortedByUser;
      this._variableHandlingEvents[(int)enHandlingArrayIdx.enHandling_ReadOnly] = this._variableHandling_ReadOnly;
      this._variableHandlingEvents[(int)enHandlingArrayIdx.enHandling_WriteOnly] = this._variableHandling_WriteOnly;
      this._variableHandlingEvents[(int)enHandlingArrayIdx.enHandling_ReadWrite] = this._variableHandling_ReadWrite;

      //   Acknowleged
      this._actionFinished_Success = new AutoResetEvent(false);
      this._actionFinished_Error = new AutoResetEvent(false);
      // Length 3 equals enActionFinishedArrayIdx.numEvents.
      this._actionFinishedEvents = new WaitHandle[3];
      this._actionFinishedEvents[(int)enActionFinishedArrayIdx.enAbortedByUser] = this._actionAbortedByUser;
      this._actionFinishedEvents[(int)enActionFinishedArrayIdx.enFinished_Success] = this._actionFinished_Success;
      this._actionFinishedEvents[(int)enActionFinishedArrayIdx.enFinished_Error] = this._actionFinished_Error;

      this._downloadActive = false;
    }

    /// <summary>
    /// The finalizer path passes false, so DisposeData only drops references and closes no handle.
    /// </summary>
    ~UploadDownloadVariableObserver()
    {
      DisposeData(false);
    }

    /// <summary>
    /// Closes all events, then suppresses finalization so DisposeData does not run a second time.
    /// </summary>
    public void Dispose()
    {
      DisposeData(true);
      System.GC.SuppressFinalize(this);
    }

    private void DisposeData(bool Disposing)
    {
      // Set before anything is closed so callbacks that arrive during or after teardown return at
      // their first check instead of setting closed events.
      this._actionCanceled = true;

      if (Disposing)
      {
        //   common managed events
        if (this._variableValidity_True != null) this._variableValidity_True.Close();
        if (this._variableValidity_False != null) this._variableValidity_False.Close();
        if (this._variableValidityEvents != null)
        {
          // The chained assignment empties all three slots; the abort event is referenced here but
          // closed only once, further down.
          this._variableValidityEvents[(int)enValidityArrayIdx.enAbortedByUser] =
            this._variableValidityEvents[(int)enValidityArrayIdx.enValidity_True] =
            this._variableValidityEvents[(int)enValidityArrayIdx.enValidity_False] = null;
        }

        if (this._variableHandling_ReadOnly != null) this._variableHandling_ReadOnly.Close();
        if (this._variableHandling_WriteOnly != null) this._variableHandling_WriteOnly.Close();
        if (this._variableHandling_ReadWrite != null) this._variableHandling_ReadWrite.Close();
        if (this._variableHandlingEvents != null)
        {
          this._variableHandlingEvents[(int)enHandlingArrayIdx.enAbortedByUser] =
            this._variableHandlingEvents[(int)enHandlingArrayIdx.enHandling_ReadOnly] =
            this._variableHandlingEvents[(int)enHandlingArrayIdx.enHandling_WriteOnly] =
            this._variableHandlingEvents[(int)enHandlingArrayIdx.enHandling_ReadWrite] = null;
        }

        //   specific managed events
        if (this._actionFinishedEvents != null)
        {
          // Array slots are cleared before the abort and finished events are closed, so the arrays
          // no longer hold closed handles.
          this._actionFinishedEvents[(int)enActionFinishedArrayIdx.enAbortedByUser] =
            this._actionFinishedEvents[(int)enActionFinishedArrayIdx.enFinished_Success] =
            this._actionFinishedEvents[(int)enActionFinishedArrayIdx.enFinished_Error] = null;
        }
        if (this._actionFinished_Error != null) this._actionFinished_Error.Close();
        if (this._actionFinished_Success != null) this._actionFinished_Success.Close();
        // The shared abort event is closed after the three arrays that reference it have been
        // emptied.
        if (this._actionAbortedByUser != null) this._actionAbortedByUser.Close();
      }
      // These assignments run on both the Dispose and finalizer paths, outside the Disposing
      // branch.
      this._variableValidity_True = null;
      this._variableValidity_False = null;
      this._variableValidityEvents = null;

      this._variableHandling_ReadOnly = null;
      this._variableHandling_WriteOnly = null;
      this._variableHandling_ReadWrite = null;
      this._variableHandlingEvents = null;

      this._actionFinished_Success = null;
      this._actionFinished_Error = null;
      this._actionFinishedEvents = null;
      this._actionAbortedByUser = null;
    }

    /// <summary>
    /// Cancels the upload/download action.
    /// </summary>
    public void CancelAction()
    {
      // A disposed instance has a null abort event, so cancelling after Dispose fails this
      // contract check.
      DbC.RequireMemberNotNull(this, this._actionAbortedByUser);
      // The flag is set before the event so that, once a wait wakes on the abort slot,
      // UploadVariable already sees the cancel and reports enAborted rather than enInvalid or
      // enHandlingWriteOnly.
      this._actionCanceled = true;
      this._actionAbortedByUser.Set();
    }

    /// <summary>
    /// Initiates an upload, waits for acknowledge by TLOPC or time-out.
    /// </summary>
    /// <param name="itemTloId">Item-Id of the TLO</param>
    /// <returns>State in which the variable update has finished</returns>
    internal enVarUpdateFinished UploadVariable(Int16 itemTloId)
    {
      // Every branch below overwrites this; enTimeout is only the starting value.
      enVarUpdateFinished variableState = enVarUpdateFinished.enTimeout;

      // A cancel before the call skips all observation and yields enAborted.
      if (!_actionCanceled)
      {
        Log.Trace(this, "UploadDownloadVariableObserver::UploadVariable [" + itemTloId.ToString() + "]");

        // Clears the download flag so the validity and handling callbacks filter on the On
        // attribute flag during an upload.
        _downloadActive = false;

        // Each pre-check can block for up to ACTION_TIMEOUT, so an upload may wait three timeouts
        // in total. A pre-check also returns false on timeout or abort, so a failed check reports
        // enTimeout if the connection is broken, else enAborted if cancelled, else enInvalid or
        // enHandlingWriteOnly.
        if (IsItemValid(itemTloId))
        {
          // Read is allowed for ReadOnly or ReadWrite handling; WriteOnly, timeout or abort send
          // the upload to the failure branch.
          if (IsItemHandlingReadAllowed(itemTloId))
          {
            // Looks up the attribute id of the item's ulValue attribute, the one whose
            // confirmation flags are awaited.
            Int32 ulValueAttr =
              _Manager.Host.AttributeTable.GetTLOAttributeId(itemTloId, (Int16)Types.eAttributes.ulValue);

            Log.Trace(this, "UploadDownloadVariableObserver::UploadVariable [" + itemTloId.ToString() + ", " + ulValueAttr.ToString() + "], Waiting for the value");

            Types.tAttributeFlags attrflags;
            Types.tParamFlags paramflags;
            // Callback_ObserverValue sets the success or error event from the parameter flags it
            // receives.
            _Manager.Host.SimpleObserve.StartObserve(ulValueAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverValue, out attrflags, out paramflags);

            Log.Trace(this, "UploadDownloadVariableObserver::UploadVariable [" + itemTloId.ToString() + "], Flags: " + paramflags.ToString());

            // Blocks until a confirmation, an error, a cancel or the timeout; for example an
            // incorrect-value confirmation sets slot 2, which becomes enFinished_Error.
            enActionFinishedArrayIdx arrIdx = (enActionFinishedArrayIdx)WaitHandle.WaitAny(_actionFinishedEvents, UploadDownloadManager.ACTION_TIMEOUT, false);

            // Observation stops whatever the wait result was, before it is interpreted, so no
            // further value callbacks arrive for this attribute.
            _Manager.Host.SimpleObserve.StopObserve(ulValueAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverValue);

            Log.Trace(this, "UploadDownloadVariableObserver::UploadVariable [" + itemTloId.ToString() + "], received: " + arrIdx.ToString());
            // Maps wait slots to results: 1 to enSuccess, 2 to enError, 0 to enAborted and
            // WaitTimeout to enTimeout.
            switch (arrIdx)
            {
              case enActionFinishedArrayIdx.enFinished_Success: variableState = enVarUpdateFinished.enSuccess; break;
              case enActionFinishedArrayIdx.enFinished_Error: variableState = enVarUpdateFinished.enError; break;
              case enActionFinishedArrayIdx.enAbortedByUser: variableState = enVarUpdateFinished.enAborted; break;
              case enActionFinishedArrayIdx.enWaitHandleTimeout: variableState = enVarUpdateFinished.enTimeout; break;
            }
          }
          else
          {
            // Item does not allow Handling.ReadOnly
            if (_Manager.Host.IsConnectionBroken)
              variableState = enVarUpdateFinished.enTimeout;
            else if (_actionCanceled)
              variableState = enVarUpdateFinished.enAborted;
            else
              variableState = enVarUpdateFinished.enHandlingWriteOnly;
            Log.Trace(this, "UploadDownloadVariableObserver::UploadVariable [" + itemTloId.ToString() + "], HANDLING WRITE-ONLY");
          }
        }
        else
        {
          // Item is INVALID
          if (_Manager.Host.IsConnectionBroken)
            variableState = enVarUpdateFinished.enTimeout;
          else if (_actionCanceled)
            variableState = enVarUpdateFinished.enAborted;
          else
            variableState = enVarUpdateFinished.enInvalid;

          Log.Trace(this, "UploadDownloadVariableObserver::UploadVariable [" + itemTloId.ToString() + "], INVALID");
        }
      }
      else
      {
        // Action canceled
        variableState = enVarUpdateFinished.enAborted;
      }
      Log.Trace(this, "UploadDownloadVariableObserver::UploadVariable [" + itemTloId.ToString() + "], Finished(" + variableState.ToString() + ")");
      return variableState;
    }

    /// <summary>
    /// Determine TLO validity.
    /// </summary>
    /// <param name="itemTloId">Item-Id of the TLO</param>
    /// <returns>True: TLO is valid, otherwise false</returns>
    private bool IsItemValid(short itemTloId)
    {
      // Stays false unless the validity callback signals true.
      bool isValid = false;

      // Looks up the item's eValidity attribute id for the observation.
      Int32 ValidityItemAttr =
          _Manager.Host.AttributeTable.GetTLOAttributeId(itemTloId, (Int16)Types.eAttributes.eValidity);

      Types.tAttributeFlags attrflags;
      Types.tParamFlags paramflags;
      _Manager.Host.SimpleObserve.StartObserve(ValidityItemAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverValidity, out attrflags, out paramflags);

      // Only slot 1 (validity true) leads to true; a false value, a cancel and the timeout all
      // give false.
      enValidityArrayIdx arrIdx = (enValidityArrayIdx)WaitHandle.WaitAny(_variableValidityEvents, UploadDownloadManager.ACTION_TIMEOUT, false);

      // Stopped before the result is read so Callback_ObserverValidity is not invoked again for
      // this check.
      _Manager.Host.SimpleObserve.StopObserve(ValidityItemAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverValidity);
      switch (arrIdx)
      {
        case enValidityArrayIdx.enWaitHandleTimeout: isValid = false; break;
        case enValidityArrayIdx.enValidity_True: isValid = true; break;
        case enValidityArrayIdx.enValidity_False: isValid = false; break;
        case enValidityArrayIdx.enAbortedByUser: isValid = false; break;
      }
      return isValid;
    }

    /// <summary>
    /// Determined, if the item is configured for uploading
    /// </summary>
    /// <param name="itemTloId"></param>
    private bool IsItemHandlingReadAllowed(short itemTloId)
    {
      // Uses the same handling events and callback as IsItemHandlingWriteAllowed; only the mapping
      // of the result differs.
      bool isHandlingReadAllowed = false;

      Int32 HandlingItemAttr =
          _Manager.Host.AttributeTable.GetTLOAttributeId(itemTloId, (Int16)Types.eAttributes.eHandling);

      Types.tAttributeFlags attrflags;
      Types.tParamFlags paramflags;
      _Manager.Host.SimpleObserve.StartObserve(HandlingItemAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverHandling, out attrflags, out paramflags);

      enHandlingArrayIdx arrIdx = (enHandlingArrayIdx)WaitHandle.WaitAny(_variableHandlingEvents, UploadDownloadManager.ACTION_TIMEOUT, false);

      _Manager.Host.SimpleObserve.StopObserve(HandlingItemAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverHandling);
      // ReadOnly and ReadWrite give true; WriteOnly, abort and timeout give false.
      switch (arrIdx)
      {
        case enHandlingArrayIdx.enWaitHandleTimeout: isHandlingReadAllowed = false; break;
        case enHandlingArrayIdx.enHandling_ReadOnly: isHandlingReadAllowed = true; break;
        case enHandlingArrayIdx.enHandling_ReadWrite: isHandlingReadAllowed = true; break;
        case enHandlingArrayIdx.enHandling_WriteOnly: isHandlingReadAllowed = false; break;
        case enHandlingArrayIdx.enAbortedByUser: isHandlingReadAllowed = false; break;
      }
      return isHandlingReadAllowed;
    }

    /// <summary>
    /// Determined, if the item is configured for downloading
    /// </summary>
    /// <param name="itemTloId"></param>
    private bool IsItemHandlingWriteAllowed(short itemTloId)
    {
      // Same observation sequence as the read check, but true for WriteOnly or ReadWrite.
      bool isHandlingWriteAllowed = false;

      Int32 HandlingItemAttr =
          _Manager.Host.AttributeTable.GetTLOAttributeId(itemTloId, (Int16)Types.eAttributes.eHandling);

      Types.tAttributeFlags attrflags;
      Types.tParamFlags paramflags;
      _Manager.Host.SimpleObserve.StartObserve(HandlingItemAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverHandling, out attrflags, out paramflags);

      enHandlingArrayIdx arrIdx = (enHandlingArrayIdx)WaitHandle.WaitAny(_variableHandlingEvents, UploadDownloadManager.ACTION_TIMEOUT, false);

      _Manager.Host.SimpleObserve.StopObserve(HandlingItemAttr, Types.eOnOfflineIdx.eOffline, Callback_ObserverHandling);
      switch (arrIdx)
      {
        case enHandlingArrayIdx.enWaitHandleTimeout: isHandlingWriteAllowed = false; break;
        case enHandlingArrayIdx.enHandling_ReadOnly: isHandlingWriteAllowed = false; break;
        case enHandlingArrayIdx.enHandling_WriteOnly: isHandlingWriteAllowed = true; break;
        case enHandlingArrayIdx.enHandling_ReadWrite: isHandlingWriteAllowed = true; break;
        case enHandlingArrayIdx.enAbortedByUser: isHandlingWriteAllowed = false; break;
      }
      return isHandlingWriteAllowed;
    }

    /// <summary>
    /// Method called by device driver.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="attrflags"></param>
    /// <param name="Attr"></param>
    /// <param name="Status"></param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void Callback_ObserverValidity(Types.IAttributeValueBase value, Types.tAttributeFlags attrflags, Types.tParamFlags paramflags, Int32 Attr, Types.eOnOfflineIdx Status)
    {
      // Synchronized locks on this instance, so the callbacks run one at a time with each other,
      // though not with the waiting thread.
      if (!_actionCanceled)
      {
        try
        {
          Log.Trace(this, " -- Callback_ObserverValidity - : [" + Attr.ToString() + "] : " + value.ToString() + " : ATTRS  : " + attrflags.ToString());

          // If the value is not a boolean, val is null and GetValue throws; the exception is
          // logged, no event is set, and IsItemValid waits until its timeout.
          Types.IAttrValueBoolean val = value as Types.IAttrValueBoolean;

          // Notifications carrying the On attribute flag are ignored unless a download is active,
          // so the wait keeps running until another notification, a cancel or the timeout.
          if (_downloadActive || ((attrflags & Types.tAttributeFlags.On) != Types.tAttributeFlags.On))
          {
            if (val.GetValue() == true)
            {
              this._variableValidity_True.Set();
            }
            else
            {
              this._variableValidity_False.Set();
            }
          }
        }
        catch (Exception e)
        {
          Log.Trace(this,
            " -- Callback_ObserverValidity - Exception: " + e.Message
          );
        }
      }
    }

    /// <summary>
    /// Method called by device driver.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="attrflags"></param>
    /// <param name="Attr"></param>
    /// <param name="Status"></param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void Callback_ObserverHandling(Types.IAttributeValueBase value, Types.tAttributeFlags attrflags, Types.tParamFlags paramflags, Int32 Attr, Types.eOnOfflineIdx Status)
    {
      if (!_actionCanceled)
      {
        try
        {
          // A value of another type leaves val null; the resulting exception is caught and logged
          // and no handling event is set.
          Types.IAttrValueHandling val = value as Types.IAttrValueHandling;

          Log.Trace(this, " -- Callback_ObserverHandling - : [" + Attr.ToString() + "] : " + value.ToString() + " : ATTRS  : " + attrflags.ToString());

          if (_downloadActive || ((attrflags & Types.tAttributeFlags.On) != Types.tAttributeFlags.On))
          {
            // Both bits set means ReadWrite; for example ReadOnly|WriteOnly sets slot 3, and the
            // read check returns true.
            Types.eHandling handling = val.GetValue();
            if (((handling & Types.eHandling.ReadOnly) == Types.eHandling.ReadOnly) &&
                ((handling & Types.eHandling.WriteOnly) == Types.eHandling.WriteOnly))
            {
              this._variableHandling_ReadWrite.Set();
            }
            else if ((handling & Types.eHandling.WriteOnly) == Types.eHandling.WriteOnly)
            {
              this._variableHandling_WriteOnly.Set();
            }
            else
            {
              // Any other value, including one with neither bit, is treated as ReadOnly.
              this._variableHandling_ReadOnly.Set();
            }
          }
        }
        catch (Exception e)
        {
          Log.Trace(this,
            " -- Callback_ObserverHandling - Exception: " + e.Message
          );
        }
      }
    }

    /// <summary>
    /// Callback when value has been set to TLOPC.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void Callback_ObserverValue(
            Types.IAttributeValueBase value, Types.tAttributeFlags attrflags, Types.tParamFlags paramflags, Int32 Attr, Types.eOnOfflineIdx Status)
    {
      // Called for each notification on the observed ulValue attribute while UploadVariable waits.
      if (!_actionCanceled)
      {
        try
        {
          Log.Trace(this, " -- Callback_ObserverValue - : [" + Attr.ToString() + "] : " + value.ToString() + " : PARAMS : " + paramflags.ToString());
          Log.Trace(this, " -- Callback_ObserverValue - : [" + Attr.ToString() + "] : " + value.ToString() + " : ATTRS  : " + attrflags.ToString());

          // SetConfirmationOk is tested first, so it wins when the incorrect-value bit is also
          // set.
          if ((paramflags & Types.tParamFlags.SetConfirmationOk) == Types.tParamFlags.SetConfirmationOk)
          {
            // The null checks skip the Set when DisposeData has already dropped the event.
            if (this._actionFinished_Success != null)
              this._actionFinished_Success.Set();
          }
          else if ((paramflags & Types.tParamFlags.SetConfirmationErrorIncorrectValue) == Types.tParamFlags.SetConfirmationErrorIncorrectValue)
          {
            if (this._actionFinished_Error != null)
              this._actionFinished_Error.Set();
          }
          else if ((paramflags & Types.tParamFlags.AtDeviceStateOk) == Types.tParamFlags.AtDeviceStateOk) // Initiated via cache
          {
            if ((paramflags & Types.tParamFlags.StateQualityGood) != Types.tParamFlags.StateQualityGood)
            {
              if (this._actionFinished_Success != null)
                this._actionFinished_Success.Set();
            }
          }
        }
        catch (Exception e)
        {
          // A failure while handling a notification is only logged, so the waiting thread keeps
          // running until another event or the timeout.
          Log.Trace(this,
            " -- Callback_ObserverValue - : EXCEPTION [" + e.Message + "]");
        }
      }
    }

    /// <summary>
    /// Acts only when the SetConfirmationAccepted bit (0x40000) or the incorrect-value bit is set,
    /// and ignores every other flag combination.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void Callback_SetValue(
      Types.IAttributeValueBase value, Types.tParamFlags flags, int Attr, Types.eOnOfflineIdx Status)
    {
      if (!_actionCanceled && (
        ((flags & SetConfirmationAccepted) == SetConfirmationAccepted) ||
        ((flags & Types.tParamFlags.SetConfirmationErrorIncorrectValue) == Types.tParamFlags.SetConfirmationErrorIncorrectValue)))
      {
        // The incorrect-value bit is tested first, so it signals an error even when the accepted
        // bit is also set.
        if ((flags & Types.tParamFlags.SetConfirmationErrorIncorrectValue) == Types.tParamFlags.SetConfirmationErrorIncorrectValue)
        {
          if (this._actionFinished_Error != null)
            this._actionFinished_Error.Set();
        }
        else
        {
          if (this._actionFinished_Success != null)
            this._actionFinished_Success.Set();
        }
      }
    }
  }
}
