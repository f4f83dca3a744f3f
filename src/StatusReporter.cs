/*
 * Keeps the instrument's current hardware, connection and measurement status in one shared object
 * and raises events when that status changes. Code that detects a condition calls a Set or Clear
 * method. Each of these takes a common lock, updates a field and, in most cases only when the
 * value really changes, raises OnStatusUpdate followed by one of three category events
 * (connection, hardware status or measurement). Readers poll the Get methods. The LO unlock flag
 * also arms a DelayTimer, so a caller polling LOUnlockTimedOut learns exactly once per unlock that
 * the condition has lasted LOUnlockAbortTime. Probe state is held in arrays that are compared and
 * replaced as a set, and their change flags are cleared separately through
 * ResetProbeConnectionChange.
 */
using System;

using Agilent.Physics;
using Agilent.Physics.Timing;

/// <summary>
/// The constructor is private, so the object created by the static initializer is the only
/// instance, and it is reached through Instance.
/// </summary>
public class StatusReporter
{
    /// <summary>
    /// Delay passed to m_LOUnlockTimer when an LO unlock is first reported. LOUnlockTimedOut
    /// reports true only once this delay has run out while the unlock is still set.
    /// </summary>
    private const double LOUnlockAbortTime = 2.0;

    /// <summary>
    /// Raised by the SNS, probe, external mixer USB, USB device and hardware discovery setters.
    /// FireEvent is given this instance along with the handler list.
    /// </summary>
    public event EventHandler OnConnectionEvent;
    /// <summary>
    /// Raised by the setters for lock, overload, unlock and switch error conditions, and by the
    /// timebase DAC value setter.
    /// </summary>
    public event EventHandler OnHardwareStatusEvent;
    /// <summary>
    /// Raised by the alignment, trigger wait and control stream setters.
    /// </summary>
    public event EventHandler OnMeasurementEvent;
    /// <summary>
    /// Raised before the category event by most setters. It is not raised by the external mixer
    /// USB, USB device, hardware discovery, source control stream or timebase DAC setters.
    /// </summary>
    public event EventHandler OnStatusUpdate;

    // Singleton Object
    private static StatusReporter m_Instance = new StatusReporter();

    /// <summary>
    /// One lock shared by every setter and by the LO abort handshake, so each field change and the
    /// signals that follow it happen as one step with respect to other setters.
    /// </summary>
    private object m_SetStatusLockObject;
        
    /// <summary>
    /// Set and cleared only by SetAligning and ClearAligning. SetCurrentAlignment leaves this flag
    /// as it is.
    /// </summary>
    private bool m_Aligning;
    /// <summary>
    /// Name of the alignment in progress. ClearAligning resets it, but SetAligning does not.
    /// </summary>
    private string m_CurrentAlignment;

    /// <summary>
    /// True between SetLOUnlock and ClearLOUnlock. Only the false-to-true change arms the timer.
    /// </summary>
    private bool m_LOUnlock;
    /// <summary>
    /// Set with the unlock and cleared either by ClearLOUnlock or by the first LOUnlockTimedOut
    /// call that returns true, which makes the timeout a one-shot report.
    /// </summary>
    private bool m_LOUnlockAbortPending;
    /// <summary>
    /// Measures how long the current LO unlock has lasted. It is armed in SetLOUnlock and rearmed
    /// with zero in ClearLOUnlock.
    /// </summary>
    private DelayTimer m_LOUnlockTimer;

    /// <summary>
    /// Written by SetTimebaseState, not by SetFreqRefSource.
    /// </summary>
    private FrequencyReferenceType m_TimebaseSource;
    /// <summary>
    /// Written by SetFreqRefSource and returned by GetFreqRefSource, despite the field's name.
    /// </summary>
    private FrequencyReferenceType m_TimebaseDetected;
    /// <summary>
    /// Each of these three lock statuses has its own setter that signals only when the value
    /// differs. The constructor gives them three different starting values.
    /// </summary>
    private FrequencyReferenceLockStatus m_FrequencyReferenceStatus;
    private FrequencyReferenceLockStatus m_100MHzRefOscStatus;
    private FrequencyReferenceLockStatus m_4800MHzSecondLOStatus;
    /// <summary>
    /// Changed through SetExtFreqRefValid, which signals only when the new value differs.
    /// </summary>
    private bool m_ExtFreqRefValid;

    /// <summary>
    /// Single ADC overload flag. Set and Clear signal only on a real transition.
    /// </summary>
    private bool m_AdcOverload;

    /// <summary>
    /// Connection flag that raises OnConnectionEvent, not a hardware status event, when it changes.
    /// </summary>
    private bool m_SNSConnected;
            
    // BBIQ Input Overload
    private bool[] m_BBIQInputOverload;
     
    // Probe Connected State
    private bool[] m_ProbeConnected;
    // Probe State Change
    private bool[] m_ProbeConnectionChange;

    // Digitize trigger status
    private bool m_WaitingForTrigger;

    // BBIQ 100MHz DCM PLL unlock
    private bool m_BBIQ100MHzDcmPllUnlock;
    // BBIQ LVDS PLL unlock
    private bool m_BBIQFeldsparLvdsPllUnlock;
    // BBIQ FPGA PLL unlock
    private bool m_BBIQFpgaPllUnlock;

    // Control stream trigger state
    private bool m_SourceWaitingForTrigger;
    /// <summary>
    /// Changes to this flag raise only OnMeasurementEvent, with no OnStatusUpdate.
    /// </summary>
    private bool m_SourceInControlStream;

    /// <summary>
    /// The three source conditions below each have a Set and Clear pair that signals only on
    /// transition.
    /// </summary>
    private bool m_CRFSourceALCUnlevelled;
    private bool m_CRFSourceFreqUnlock;
    private bool m_CRFSourceDACOverload;

    // RFPreselector
    private bool m_RFPreselOverload;
    /// <summary>
    /// Error flags for two preselector switches, kept separately so each can be cleared on its own.
    /// </summary>
    private bool m_RFPreselBypassSwitchErr;
    private bool m_RFPreselRF2SwitchErr;

    /// <summary>
    /// Changes raise only OnConnectionEvent, with no OnStatusUpdate.
    /// </summary>
    private bool m_ExternalMixerUSBConnected;

    /// <summary>
    /// Derived from m_USBDeviceCounter: true after any connect, false only once the counter returns
    /// to zero.
    /// </summary>
    private bool m_USBDeviceConnected;
    /// <summary>
    /// Raised and cleared on every call, with a connection event each time, whether or not the
    /// value changes.
    /// </summary>
    private bool m_DiscoveringHardware;

    /// <summary>
    /// Both flags below signal on every Set and Clear call, even when the value is already what was
    /// asked for.
    /// </summary>
    private bool m_ExternalMixerLostLOPower;
    private bool m_ExternalUsbPreampOverload;

    /// <summary>
    /// Changes raise only OnHardwareStatusEvent.
    /// </summary>
    private uint m_TimebaseDacValue;
    
    /// <summary>
    /// Counts connect calls not yet matched by a clear, so several USB devices can be tracked with
    /// one flag.
    /// </summary>
    private uint m_USBDeviceCounter;

    /// <summary>
    /// Runs once from the static initializer. It gives the BBIQ array two entries and each probe
    /// array four; SetProbeConnectionsChange may later replace the probe arrays with arrays of
    /// another length.
    /// </summary>
    private StatusReporter()
    {
        m_SetStatusLockObject = new object();
        // Created here so SetLOUnlock can call SetDelay on it without a null check.
        m_LOUnlockTimer = new DelayTimer();

        m_Aligning = false;
        m_CurrentAlignment = "";

        m_LOUnlock = false;
        m_LOUnlockAbortPending = false;

        m_TimebaseSource = FrequencyReferenceType.FREQ_REF_NONE;
        m_TimebaseDetected = FrequencyReferenceType.FREQ_REF_NONE;
        m_FrequencyReferenceStatus = FrequencyReferenceLockStatus.FREQ_REF_LOCK_STATUS_UNLOCKED;
        m_100MHzRefOscStatus = FrequencyReferenceLockStatus.FREQ_REF_LOCK_STATUS_TIMEOUT;
        m_4800MHzSecondLOStatus = FrequencyReferenceLockStatus.FREQ_REF_LOCK_STATUS_NOT_CALIBRATED;
        m_ExtFreqRefValid = false;

        m_AdcOverload = false;
            
        m_SNSConnected = false;

        // SetBBIQInputOverload and ClearBBIQInputOverload ignore indexes of 2 and above because of
        // this size.
        m_BBIQInputOverload = new bool[2];  // 2 BBIQ Inputs

        // Both probe arrays are replaced by SetProbeConnectionsChange if a caller passes arrays of
        // another length.
        m_ProbeConnected = new bool[4];        // 0 to 3 (for 4 possible probe connections are possible)
        m_ProbeConnectionChange = new bool[4]; // 0 to 3 (for 4 possible probe connections are possible)
 
        m_WaitingForTrigger = false;

        m_BBIQ100MHzDcmPllUnlock = false;
        m_BBIQFeldsparLvdsPllUnlock = false;
        m_BBIQFpgaPllUnlock = false;

        m_SourceWaitingForTrigger = false;
        m_SourceInControlStream = false;

        m_CRFSourceALCUnlevelled = false;
        m_CRFSourceFreqUnlock = false;
        m_CRFSourceDACOverload = false;

        m_RFPreselOverload = false;
        m_RFPreselBypassSwitchErr = false;
        m_RFPreselRF2SwitchErr = false;
        
        m_ExternalMixerUSBConnected = false;

        m_USBDeviceConnected = false;
        m_ExternalMixerLostLOPower = false;
        m_ExternalUsbPreampOverload = false;
        m_DiscoveringHardware = false;
        m_TimebaseDacValue = 0;

        m_USBDeviceCounter = 0;
    }

    /// <summary>
    /// Returns the same object on every call. The static field initializer builds it before the
    /// class is first used.
    /// </summary>
    public static StatusReporter Instance
    {
        get
        {
            return m_Instance;
        }
    }

    /// <summary>
    /// Raises both events on every call, even when already aligning. It does not change the
    /// alignment name.
    /// </summary>
    public void SetAligning()
    {
        lock ( m_SetStatusLockObject )
        {
            m_Aligning = true;
            SignalStatusUpdate();
            SignalMeasurementEvent();
        }
    }

    /// <summary>
    /// Empties the alignment name as well, so GetCurrentAlignment returns an empty string after
    /// this call. It signals on every call.
    /// </summary>
    public void ClearAligning()
    {
        lock ( m_SetStatusLockObject )
        {
            m_CurrentAlignment = "";
            m_Aligning = false;
            SignalStatusUpdate();
            SignalMeasurementEvent();
        }
    }

    public bool GetAligning()
    {
        return m_Aligning;
    }

    /// <summary>
    /// Stores the name without setting m_Aligning. It signals on every call, even when the name is
    /// the same.
    /// </summary>
    public void SetCurrentAlignment( string whichAlignment )
    {
        lock ( m_SetStatusLockObject )
        {
            m_CurrentAlignment = whichAlignment;
            SignalStatusUpdate();
            SignalMeasurementEvent();
        }
    }
    public string GetCurrentAlignment()
    {
        return m_CurrentAlignment;
    }


    /// <summary>
    /// Acts only on the false-to-true change. Repeated calls while already unlocked do not restart
    /// the delay, so the timeout is counted from the first report.
    /// </summary>
    public void SetLOUnlock()
    {
        lock ( m_SetStatusLockObject ) 
        {
            if ( m_LOUnlock == false )
            {
                m_LOUnlock = true;
                m_LOUnlockAbortPending = true;
                // LOUnlockTimedOut checks this timer; the pending flag set just above lets it
                // report the timeout once.
                m_LOUnlockTimer.SetDelay( LOUnlockAbortTime );
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    /// <summary>
    /// Acts only if an unlock is recorded. It drops any pending abort and rearms the timer with
    /// zero, so a later SetLOUnlock starts a fresh delay.
    /// </summary>
    public void ClearLOUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_LOUnlock == true )
            {
                m_LOUnlock = false;
                m_LOUnlockAbortPending = false;
                m_LOUnlockTimer.SetDelay( 0.0 );
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetLOUnlock()
    {
        return m_LOUnlock;
    }
        
    /// <summary>
    /// Read under the lock so the value agrees with the clearing done inside LOUnlockTimedOut.
    /// </summary>
    public bool GetLOUnlockAbortPending()
    {
        bool pending = false;

        lock ( m_SetStatusLockObject ) 
        {
            pending = m_LOUnlockAbortPending;
        }

        return pending;
    }

    /// <summary>
    /// One-shot poll. After SetLOUnlock, calls return false until the timer reports done. The first
    /// call after that returns true and clears the pending flag, and later calls return false until
    /// ClearLOUnlock and a new SetLOUnlock arm it again.
    /// </summary>
    public bool LOUnlockTimedOut()
    {
        bool timedout = false;

        lock ( m_SetStatusLockObject ) 
        {
            // All three must hold: the unlock still set, no earlier true result for this unlock,
            // and the delay run out.
            if ( m_LOUnlock && m_LOUnlockAbortPending && m_LOUnlockTimer.DelayDone() )
            {
                m_LOUnlockAbortPending = false;
                timedout = true;
            }
        }

        return timedout;
    }
    

    /// <summary>
    /// Updates the detected reference, m_TimebaseDetected, and signals only when the value differs
    /// from the stored one.
    /// </summary>
    public void SetFreqRefSource( FrequencyReferenceType source )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_TimebaseDetected != source )
            {
                m_TimebaseDetected = source;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public FrequencyReferenceType GetFreqRefSource()
    {
        return m_TimebaseDetected;
    }
    
    /// <summary>
    /// Updates m_TimebaseSource, the field GetTimebaseState returns, and signals only on change.
    /// </summary>
    public void SetTimebaseState( FrequencyReferenceType source )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_TimebaseSource != source )
            {
                m_TimebaseSource = source;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public FrequencyReferenceType GetTimebaseState()
    {
        return m_TimebaseSource;
    }

    public void SetExtFreqRefValid( bool arg )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_ExtFreqRefValid != arg )
            {
                m_ExtFreqRefValid = arg;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetExtFreqRefValid()
    {
        return m_ExtFreqRefValid;
    }

    /// <summary>
    /// The setters for the three lock statuses all follow the same pattern: compare, store and
    /// signal only on a difference.
    /// </summary>
    public void SetFreqRefLockStatus( FrequencyReferenceLockStatus status )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_FrequencyReferenceStatus != status )
            {
                m_FrequencyReferenceStatus = status;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public FrequencyReferenceLockStatus GetFreqRefLockStatus()
    {
        return m_FrequencyReferenceStatus;
    }

    public void Set100MHzFreqRefLockStatus( FrequencyReferenceLockStatus status )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_100MHzRefOscStatus != status )
            {
                m_100MHzRefOscStatus = status;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public FrequencyReferenceLockStatus Get100MHzFreqRefLockStatus()
    {
        return m_100MHzRefOscStatus;
    }

    public void Set4800MHzSecondLOLockStatus( FrequencyReferenceLockStatus status )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_4800MHzSecondLOStatus != status )
            {
                m_4800MHzSecondLOStatus = status;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public FrequencyReferenceLockStatus Get4800MHzSecondLOLockStatus()
    {
        return m_4800MHzSecondLOStatus;
    }

    /// <summary>
    /// A change raises OnStatusUpdate and OnMeasurementEvent. Passing the current value does
    /// nothing.
    /// </summary>
    public void SetWaitingForTrigger( bool arg )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_WaitingForTrigger != arg )
            {
                m_WaitingForTrigger = arg;
                SignalStatusUpdate();
                SignalMeasurementEvent();
            }
        }
    }

    public bool GetWaitingForTrigger()
    {
        return m_WaitingForTrigger;
    }

    /// <summary>
    /// Signals only on the false-to-true change, so repeated overload reports do not flood
    /// subscribers.
    /// </summary>
    public void SetAdcOverload()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_AdcOverload == false )
            {
                m_AdcOverload = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public void ClearAdcOverload()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_AdcOverload == true )
            {
                m_AdcOverload = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetAdcOverload()
    {
        return m_AdcOverload;
    }

    /// <summary>
    /// Connection events are raised only on a transition, in both directions.
    /// </summary>
    public void SetSNSConnected()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_SNSConnected == false )
            {
                m_SNSConnected = true;
                SignalStatusUpdate();
                SignalConnectionEvent();
            }
        }
    }

    public void ClearSNSConnected()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_SNSConnected == true )
            {
                m_SNSConnected = false;
                SignalStatusUpdate();
                SignalConnectionEvent();
            }
        }
    }

    public bool GetSNSConnected()
    {
        return m_SNSConnected;
    }
    
    /// <summary>
    /// Compares both incoming arrays with the stored ones and, only if something differs, copies
    /// them in and raises the status and connection events. Example: stored {F,F,F,F}/{F,F,F,F} and
    /// incoming {T,F,F,F}/{T,F,F,F} differ at index 0, so the arrays are copied and both events
    /// fire. Sending the same arrays again does nothing.
    /// </summary>
    public void SetProbeConnectionsChange( bool[] probeConnected, bool[] connectionChange )
    {
        lock ( m_SetStatusLockObject )
        {
            bool connectionStateChanged = false;
            // A length mismatch reallocates both stored arrays to the length of probeConnected and
            // always counts as a change.
            if ( m_ProbeConnected == null ||
                  m_ProbeConnectionChange == null ||
                  probeConnected.Length != m_ProbeConnected.Length ||
                  connectionChange.Length != m_ProbeConnectionChange.Length )
            {
                m_ProbeConnected = new bool[probeConnected.Length];
                m_ProbeConnectionChange = new bool[probeConnected.Length];
                connectionStateChanged = true;
            }
            else
            {
                // Loops over the stored length, which at this point equals the lengths of both
                // incoming arrays.
                for ( int i = 0; i < m_ProbeConnected.Length; i++ )
                {
                    connectionStateChanged |= ( m_ProbeConnected[i] != probeConnected[i] );
                    connectionStateChanged |= ( m_ProbeConnectionChange[i] != connectionChange[i] );
                }
            }

            // Only update and signal if we have a state change
            if ( connectionStateChanged )
            {
                // The copies go through the public setters, which take the same lock again. This
                // is allowed because the lock is already held by this thread.
                SetProbeConnected( probeConnected );
                SetProbeConnectionChange( connectionChange );
                SignalStatusUpdate();
                SignalConnectionEvent();
            }
        }
    }

    /// <summary>
    /// Copies the values into the existing array, so a reference obtained earlier from
    /// GetProbeConnected sees them. CopyTo throws if arg is longer than the stored array. No event
    /// is raised.
    /// </summary>
    public void SetProbeConnected( bool[] arg )
    {
        lock ( m_SetStatusLockObject )
        {
            arg.CopyTo( m_ProbeConnected, 0 );
        }
    }
    /// <summary>
    /// Returns the stored array itself, not a copy, so callers see later updates in place.
    /// </summary>
    public bool[] GetProbeConnected()
    {
        return m_ProbeConnected;
    }

    /// <summary>
    /// Like SetProbeConnected, it copies into the existing array and raises no event.
    /// </summary>
    public void SetProbeConnectionChange( bool[] arg )
    {
        lock ( m_SetStatusLockObject )
        {
            arg.CopyTo( m_ProbeConnectionChange, 0 );
        }
    }
    public bool[] GetProbeConnectionChange()
    {
        return m_ProbeConnectionChange;
    }
    /// <summary>
    /// Sets every change flag to false without raising an event. A later SetProbeConnectionsChange
    /// that reports change flags set then counts as a change again.
    /// </summary>
    public void ResetProbeConnectionChange()
    {
        lock ( m_SetStatusLockObject )
        {
            Array.Clear( m_ProbeConnectionChange, 0, m_ProbeConnectionChange.Length );
        }
    }

    /// <summary>
    /// Indexes at or beyond the array length are ignored. Only a false-to-true change for that
    /// input signals.
    /// </summary>
    public void SetBBIQInputOverload( int input )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQInputOverload != null )                                  // Must not be null
            {
                if ( input < m_BBIQInputOverload.Length )                       // Must be a valid index
                {
                    if ( m_BBIQInputOverload[input] == false )                  // Only update for state change
                    {
                        m_BBIQInputOverload[input] = true;
                        SignalStatusUpdate();
                        SignalHardwareStatusEvent();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same index rule as SetBBIQInputOverload. Only a true-to-false change signals.
    /// </summary>
    public void ClearBBIQInputOverload( int input )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQInputOverload != null )                                  // Must not be null
            {
                if ( input < m_BBIQInputOverload.Length )                       // Must be a valid index
                {
                    if ( m_BBIQInputOverload[input] == true )                   // Only update for state change
                    {
                        m_BBIQInputOverload[input] = false;
                        SignalStatusUpdate();
                        SignalHardwareStatusEvent();
                    }
                }
            }
        }
    }

    /// <summary>
    /// ORs every input together. Example: {false, true} gives true, and only {false, false} gives
    /// false.
    /// </summary>
    public bool GetBBIQInputOverload()
    {
        bool anyInputOverload = false;

        for ( int i = 0; i < m_BBIQInputOverload.Length; i++ )
        {
            anyInputOverload = anyInputOverload || m_BBIQInputOverload[i];
        }

        return anyInputOverload;
    }
    
    /// <summary>
    /// The three BBIQ PLL unlock flags each have a Set and Clear pair that signals the hardware
    /// status event only on a transition.
    /// </summary>
    public void SetBBIQ100MHzDcmPllUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQ100MHzDcmPllUnlock == false )        // Only update for state change
            {
                m_BBIQ100MHzDcmPllUnlock = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }

        }
    }

    public void ClearBBIQ100MHzDcmPllUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQ100MHzDcmPllUnlock == true )      // Only update for state change
            {
                m_BBIQ100MHzDcmPllUnlock = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }

        }
    }

    public bool GetBBIQ100MHzDcmPllUnlock()
    {
        return m_BBIQ100MHzDcmPllUnlock;
    }

    public void SetBBIQFeldsparLvdsPllUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQFeldsparLvdsPllUnlock == false )     // Only update for state change
            {
                m_BBIQFeldsparLvdsPllUnlock = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }

        }
    }

    public void ClearBBIQFeldsparLvdsPllUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQFeldsparLvdsPllUnlock == true )    // Only update for state change
            {
                m_BBIQFeldsparLvdsPllUnlock = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }

        }
    }

    public bool GetBBIQFeldsparLvdsPllUnlock()
    {
        return m_BBIQFeldsparLvdsPllUnlock;
    }

    public void SetBBIQFpgaPllUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQFpgaPllUnlock == false )             // Only update for state change
            {
                m_BBIQFpgaPllUnlock = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }

        }
    }

    public void ClearBBIQFpgaPllUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_BBIQFpgaPllUnlock == true )            // Only update for state change
            {
                m_BBIQFpgaPllUnlock = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }

        }
    }

    public bool GetBBIQFpgaPllUnlock()
    {
        return m_BBIQFpgaPllUnlock;
    }
    
    /// <summary>
    /// A change raises OnStatusUpdate and OnMeasurementEvent, like SetWaitingForTrigger.
    /// </summary>
    public void SetSourceWaitingForTrigger( bool arg )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_SourceWaitingForTrigger != arg )
            {
                m_SourceWaitingForTrigger = arg;
                SignalStatusUpdate();
                SignalMeasurementEvent();
            }
        }
    }

    public bool GetSourceWaitingForTrigger()
    {
        return m_SourceWaitingForTrigger;
    }

    /// <summary>
    /// Unlike the other measurement setters, this raises only OnMeasurementEvent.
    /// </summary>
    public void SetSourceInControlStream( bool arg )
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_SourceInControlStream != arg )
            {
                m_SourceInControlStream = arg;
                SignalMeasurementEvent();
            }
        }
    }

    public bool GetSourceInControlStream()
    {
        return m_SourceInControlStream;
    }

    /// <summary>
    /// The CRF source Set and Clear pairs below signal only on transition and raise OnStatusUpdate
    /// and OnHardwareStatusEvent.
    /// </summary>
    public void SetCRFSourceFreqUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_CRFSourceFreqUnlock == false )          // Only update for state change
            {
                m_CRFSourceFreqUnlock = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public void ClearCRFSourceFreqUnlock()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_CRFSourceFreqUnlock == true )            // Only update for state change
            {
                m_CRFSourceFreqUnlock = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetCRFSourceFreqUnlock()
    {
        return m_CRFSourceFreqUnlock;
    }

    public void SetCRFSourceALCUnlevelled()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_CRFSourceALCUnlevelled == false )          // Only update for state change
            {
                m_CRFSourceALCUnlevelled = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public void ClearCRFSourceALCUnlevelled()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_CRFSourceALCUnlevelled == true )            // Only update for state change
            {
                m_CRFSourceALCUnlevelled = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetCRFSourceALCUnlevelled()
    {
        return m_CRFSourceALCUnlevelled;
    }

    public void SetCRFSourceDACOverload()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_CRFSourceDACOverload == false )          // Only update for state change
            {
                m_CRFSourceDACOverload = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public void ClearCRFSourceDACOverload()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_CRFSourceDACOverload == true )            // Only update for state change
            {
                m_CRFSourceDACOverload = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetCRFSourceDACOverload()
    {
        return m_CRFSourceDACOverload;
    }

    /// <summary>
    /// The preselector overload and switch error pairs follow the same transition-only pattern.
    /// </summary>
    public void SetRFPreselOverload()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_RFPreselOverload == false )          // Only update for state change
            {
                m_RFPreselOverload = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public void ClearRFPreselOverload()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_RFPreselOverload == true )            // Only update for state change
            {
                m_RFPreselOverload = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetRFPreselOverload()
    {
        return m_RFPreselOverload;
    }

    public void SetRFPreselBypassSwitchError()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_RFPreselBypassSwitchErr == false )
            {
                m_RFPreselBypassSwitchErr = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public void ClearRFPreselBypassSwitchError()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_RFPreselBypassSwitchErr == true )
            {
                m_RFPreselBypassSwitchErr = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetRFPreselBypassSwitchError()
    {
        return m_RFPreselBypassSwitchErr;
    }

    public void SetRFPreselRF2SwitchError()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_RFPreselRF2SwitchErr == false )
            {
                m_RFPreselRF2SwitchErr = true;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public void ClearRFPreselRF2SwitchError()
    {
        lock ( m_SetStatusLockObject )
        {
            if ( m_RFPreselRF2SwitchErr == true )
            {
                m_RFPreselRF2SwitchErr = false;
                SignalStatusUpdate();
                SignalHardwareStatusEvent();
            }
        }
    }

    public bool GetRFPreselRF2SwitchError()
    {
        return m_RFPreselRF2SwitchErr;
    }

    /// <summary>
    /// Raises only OnConnectionEvent, and only when the flag goes from false to true.
    /// </summary>
    public void SetExternalMixerUSBConnected()
    {
        lock ( m_SetStatusLockObject )
        {
            // Only update for state change
            if ( m_ExternalMixerUSBConnected == false )
            {
                m_ExternalMixerUSBConnected = true;
                SignalConnectionEvent();
            }
        }
    }
    /// <summary>
    /// Raises only OnConnectionEvent, and only when the flag goes from true to false.
    /// </summary>
    public void ClearExternalMixerUSBConnected()
    {
        lock ( m_SetStatusLockObject )
        {
            // Only update for state change
            if ( m_ExternalMixerUSBConnected == true )
            {
                m_ExternalMixerUSBConnected = false;
                SignalConnectionEvent();
            }
        }
    }

    public bool GetExternalMixerUSBConnected()
    {
        return m_ExternalMixerUSBConnected;
    }

    // USB Device Status
    public void SetUSBDeviceConnected()
    {
        // Each call adds one to the counter and signals, even if a device is already counted.
        // Example: two connects give a count of 2, and the flag stays true until two clears have
        // run.
        lock ( m_SetStatusLockObject )
        {
            m_USBDeviceCounter++;
            m_USBDeviceConnected = true;
            SignalConnectionEvent();
        }
    }

    public void ClearUSBDeviceConnected()
    {
        lock ( m_SetStatusLockObject )
        {
            // Keeps the unsigned counter from wrapping around when there are more clears than
            // connects. An extra clear leaves it at 0.
            if ( m_USBDeviceCounter > 0 )
            {
                m_USBDeviceCounter--;
            }
            
            // The flag drops only when no connect is left unmatched. With a count of 2, one clear
            // leaves it true.
            if ( m_USBDeviceCounter == 0 )
            {
                m_USBDeviceConnected = false;
            }
            // Signals on every clear, even when the flag stays true.
            SignalConnectionEvent();
        }
    }


    public bool GetUSBDeviceConnected()
    {
        return m_USBDeviceConnected;
    }

    /// <summary>
    /// Sets the flag and signals on every call, with no check for a change.
    /// </summary>
    public void SetDiscoveringHardware()
    {
        lock ( m_SetStatusLockObject )
        {
            m_DiscoveringHardware = true;
            SignalConnectionEvent();
        }
    }

    public void ClearDiscoveringHardware()
    {
        lock ( m_SetStatusLockObject )
        {
            m_DiscoveringHardware = false;
            SignalConnectionEvent();
        }
    }

    public bool GetDiscoveringHardware()
    {
        return m_DiscoveringHardware;
    }

    // External Mixer Lost LO Power
    public void SetExtMixLostLOPower()
    {
        // Signals on every call, even when the flag is already true.
        lock ( m_SetStatusLockObject )
        {
            m_ExternalMixerLostLOPower = true;
            SignalStatusUpdate();
            SignalHardwareStatusEvent();
        }
    }

    public void ClearExtMixLostLOPower()
    {
        // Signals on every call, even when the flag is already false.
        lock ( m_SetStatusLockObject )
        {
            m_ExternalMixerLostLOPower = false;
            SignalStatusUpdate();
            SignalHardwareStatusEvent();
        }
    }

    public bool GetExtMixLostLOPower()
    {
        return m_ExternalMixerLostLOPower;
    }

    public void SetExternalUsbPreampOverload()
    {
        // Like the lost LO power pair, both of these methods signal on every call.
        lock (m_SetStatusLockObject)
        {
            m_ExternalUsbPreampOverload = true;
            SignalStatusUpdate();
            SignalHardwareStatusEvent();
        }
    }

    public void ClearExternalUsbPreampOverload()
    {
        lock (m_SetStatusLockObject)
        {
            m_ExternalUsbPreampOverload = false;
            SignalStatusUpdate();
            SignalHardwareStatusEvent();
        }
    }

    public bool GetExternalUsbPreampOverload()
    {
        return m_ExternalUsbPreampOverload;
    }

    public void SetTimebaseDacValue(uint value)
    {
        // Signals the hardware status event only when the value changes, and does not raise
        // OnStatusUpdate.
        lock (m_SetStatusLockObject)
        {
            if (m_TimebaseDacValue != value)
            {
                m_TimebaseDacValue = value;
                SignalHardwareStatusEvent();
            }
        }
    }

    public uint GetTimebaseDacValue()
    {
        return m_TimebaseDacValue;
    }

    /// <summary>
    /// All four Signal methods lock on this instance, a different object from
    /// m_SetStatusLockObject. They are called while the setter already holds that lock, so the two
    /// locks are always taken in the same order.
    /// </summary>
    private void SignalConnectionEvent()
    {
        lock ( this )
        {
            // Passes the event's current handler list and this instance to
            // HADS.LogicalMeasHW.FireEvent.
            HADS.LogicalMeasHW.FireEvent( OnConnectionEvent, this );
        }
    }

    private void SignalHardwareStatusEvent()
    {
        lock ( this )
        {
            HADS.LogicalMeasHW.FireEvent( OnHardwareStatusEvent, this );
        }
    }

    private void SignalMeasurementEvent()
    {
        lock ( this )
        {
            HADS.LogicalMeasHW.FireEvent( OnMeasurementEvent, this );
        }
    }

    private void SignalStatusUpdate()
    {
        lock ( this )
        {
            HADS.LogicalMeasHW.FireEvent( OnStatusUpdate, this );
        }
    }
}
