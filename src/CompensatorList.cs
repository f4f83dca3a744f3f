/*
 * Groups every compensator found on a hardware manager so they can be switched on or off together
 * by compensation type, and optionally also by hardware or software implementation. Bind fills the
 * group and must run before the state methods, which loop over it. Eight cached flags sit beside
 * the compensators; all start true and record the last on/off value set for each type. GetState
 * reads only these flags, and SaveState and RecallState carry them in the same Hashtable the
 * compensators save into.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace HADS
{
    /// <summary>
    /// Decorator class that encapsulates the complexity of handling the multitude
    /// of compensators.
    /// </summary>
    public class CompensatorList : LogicalMeasHW
    {
        /// <summary>
        /// Null until Bind runs.
        /// </summary>
        private Compensator[] m_Compensators;
        /// <summary>
        /// Holds one flag per compensation type, indexed by the integer value of
        /// CompensatorListTypes. The code never indexes it with AllCompensation.
        /// </summary>
        private bool[] m_CurrentState;

        //Constructor
        public CompensatorList()
        {
            // create the current state array to hold all of the return values
            m_CurrentState = new bool[8];
            for (int i = 0; i < m_CurrentState.Length; i++)
            {
                m_CurrentState[i] = true;
            }
        }

        //PROPERTIES
        /// <summary>
        /// Accessor that returns the encapsulated list
        /// </summary>
        public Compensator[] Compensators
        {
            get { return m_Compensators; }
        }

        /// <summary>
        /// Bind this logical hardware instance to an instance of a hardware manager
        /// </summary>
        /// <param name="hwMgr">The bound hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // by default, populate the list now
            string[] hwNames = hwMgr.GetHardwareNames();
            List<Compensator> items = new List<Compensator>();
            // Loop through the hardware names to find hardware items that are compensators.
            for (int idx = 0; idx < hwNames.Length; idx++)
            {
                // Each named item is fetched and kept only if it is a Compensator, so other
                // logical hardware is skipped. The array is rebuilt from scratch on every Bind.
                LogicalMeasHW hw = hwMgr.GetHardware(hwNames[idx]);
                Compensator CompsList= hw as Compensator;
                if (CompsList != null)
                {
                    items.Add(CompsList);
                }
            }
            m_Compensators = items.ToArray();
        }

        /// <summary>
        /// Returns a new table holding the cached flags plus whatever each compensator adds to it.
        /// </summary>
        public System.Collections.Hashtable SaveState()
        {
            Hashtable retval = new Hashtable();
            this.SaveState(retval);
            return retval;
        }

        /// <summary>
        /// Hashtable.Add throws if the table already holds "CompensatorListState", so one table can
        /// take only one list's state. The flags are cloned so that later SetState calls do not
        /// change the saved copy.
        /// </summary>
        public void SaveState(Hashtable table)
        {
            // save the cached array state first
            table.Add(
                "CompensatorListState",
                m_CurrentState.Clone());

            for (int i = 0; i < m_Compensators.Length; i++)
                m_Compensators[i].SaveState(table);
        }

        /// <summary>
        /// The flags are replaced only when the key is present; otherwise the current flags stay.
        /// In both cases every compensator is still asked to recall from the same table.
        /// </summary>
        public void RecallState(Hashtable state)
        {
            // recall the cached values
            if (state.Contains("CompensatorListState"))
            {
                bool[] cachedCompensatorStates = state["CompensatorListState"] as bool[];
                m_CurrentState = cachedCompensatorStates;
            }
            // recall the main list
            for (int i = 0; i < m_Compensators.Length; i++)
                m_Compensators[i].RecallState(state);

        }

        /// <summary>
        /// Updates the cached flag for a single type, then sets CompensationState on each
        /// compensator of that type. AllCompensation skips the cache because it has no slot, but
        /// IsType matches every compensator, so all of them are switched while the eight flags keep
        /// their old values.
        /// </summary>
        public void SetState(CompensatorListTypes which, bool newState)
        {
            // do the cached version first
            if (which != CompensatorListTypes.AllCompensation)
            {
                m_CurrentState[(int)which] = newState;
            }

            for (int i = 0; i < m_Compensators.Length; i++)
            {
                if (IsType(m_Compensators[i], which))
                {
                    // toggle its state
                    m_Compensators[i].CompensationState = newState;
                }
            }
        }

        /// <summary>
        /// Only compensators matching both the given type and the given implementation are changed.
        /// The cached flags are left untouched, so GetState does not reflect changes made here.
        /// </summary>
        public void SetState(CompensatorListTypes which, CompensatorListImplementationTypes how, bool newState)
        {
            // there is no all here, just toggle the necessary items
            for (int i = 0; i < m_Compensators.Length; i++)
            {
                if (IsType(m_Compensators[i], which) && IsImplementation(m_Compensators[i], how))
                {
                    // toggle it
                    m_Compensators[i].CompensationState = newState;
                }
            }
        }

        /// <summary>
        /// Answers from the cached flags, not from the compensators, and always returns false for
        /// AllCompensation.
        /// </summary>
        public bool GetState(CompensatorListTypes which)
        {
            // All compensation is not here!
            if (which == CompensatorListTypes.AllCompensation)
            {
                return false;
            }

            // return the cached value
            return m_CurrentState[(int)which];
        }

        /// <summary>
        /// Maps a list type to the matching compensator type. AllCompensation matches any
        /// compensator, and a value outside the listed cases matches none.
        /// </summary>
        private bool IsType(Compensator comp, CompensatorListTypes whichType)
        {
            bool retval = false;
            switch (whichType)
            {
                case CompensatorListTypes.RFCompensation:
                    retval =
                        (comp.CompensationType == CompensatorAttributeType.CompensatorType.RFCompensator);
                    break;
                case CompensatorListTypes.IFCompensation:
                    retval =
                        (comp.CompensationType == CompensatorAttributeType.CompensatorType.IFCompensator);
                    break;
                case CompensatorListTypes.GainCompensation:
                    retval =
                        (comp.CompensationType == CompensatorAttributeType.CompensatorType.GainCompensator);
                    break;
                case CompensatorListTypes.DelayCompensation:
                    retval =
                        (comp.CompensationType == CompensatorAttributeType.CompensatorType.DelayCompensator);
                    break;
                case CompensatorListTypes.TransformCompensation:
                    retval =
                        (comp.CompensationType == CompensatorAttributeType.CompensatorType.TransformCompensator);
                    break;
                case CompensatorListTypes.ExternalMixCompensation:
                    retval =
                        (comp.CompensationType == CompensatorAttributeType.CompensatorType.ExternalMixCompensator);
                    break;
                case CompensatorListTypes.AdcCompensation:
                    retval =
                        (comp.CompensationType == CompensatorAttributeType.CompensatorType.AdcCompensator);
                    break;
                case CompensatorListTypes.ExternalUsbPreampCompensation:
                    retval = comp.CompensationType == CompensatorAttributeType.CompensatorType.ExternalUsbPreampCompensator;
                    break;
                case CompensatorListTypes.AllCompensation:
                    retval = true;
                    break;
                default:
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Only the hardware and software kinds can match; any other value returns false, so the
        /// three-argument SetState then changes nothing.
        /// </summary>
        private bool IsImplementation(Compensator comp, CompensatorListImplementationTypes howType)
        {
            bool retval = false;
            switch (howType)
            {
                case CompensatorListImplementationTypes.HardwareCompensation:
                    retval =
                        (comp.ImplementationType == CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation);
                    break;
                case CompensatorListImplementationTypes.SoftwareCompensation:
                    retval =
                        (comp.ImplementationType == CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation);
                    break;
                default:
                    break;
            }

            return retval;
        }
    }
}
