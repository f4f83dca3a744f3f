//This file contains the following classes:
//1. Aif255FpgaUpdate

using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;


namespace HADS
{
    /// <summary>
    /// Reprograms the AIF255 FPGA over the JTAG chain; non-programmable boards use the base update.
    /// </summary>
    public class Aif255FpgaUpdate : Aif255JtagUpdate
    {
        #region public attributes
        #endregion

        #region constructor

        #region public Aif255FpgaUpdate()

        public Aif255FpgaUpdate() : base()
        {
        }                                   // End constructor

        #endregion
        #endregion

        #region IAifAssemblyUpdate members

        #region public virtual void UpdateAssembly(string sourceFile)

        public override void UpdateAssembly(string sourceFile)
        {
            if( m_IsProgramable )
            {

                // All PSoCs must match before programming starts, or the update stops with an
                // exception.
                if( ! AllPSoCsMatch() )
                {
                    throw new Exception("Aif255FpgaUpdate.UpdateAssembly() - AIF255 device programming sequencing error");
                }

                // If validation POD-X was active, we should attempt to migrate
                // back to Linear On state, without warying about any error.
                if( ( m_Aif255PSoCControl != null ) && ( (int) m_Aif255PSoCControl.CurrentPSoCRunState >= (int) PSoCRunStates.Linear_Regulators_On ) )
                {
                    // A failed step back to linear-regulators-on is tolerated; only the queued
                    // HADS errors are cleared.
                    if( ! m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.Linear_Regulators_On) )
                    {
                        // Ignore errors arrised from above step, especially right
                        // after power on state, we should not do anything very major.
                        // But, do clear HADS error buffer if there are any errors.
                        m_HadsErrorBuilder.Clear();
                    }
                }

                // Grab the lock...
                lock ( sm_LockObject )
                {
                    // Latch must be verified as is never randomly set.
                    if( ! m_JtagChainSelect.Set((byte) 1) )     // End if ... JtagChainSelect
                    {
                        // Chain select is verified before any data goes out, so a bad latch never
                        // reaches the JTAG port.
                        throw new Exception("Aif255FpgaUpdate.UpdateAssembly() - JTAG chain select latch error");
                    }   // End if... JtagChainSelect latch

                    // Chain select 1 is held only while the file is sent and is set to 3
                    // afterward, all under the shared static lock.
                    m_BusCtrl.AssemblyUpdate(sourceFile, m_JTAGPort);

                    // Latch must be verified as is never randomly set.
                    if( ! m_JtagChainSelect.Set((byte) 3) )     // End if ... JtagChainSelect
                    {
                        // If the update call throws, chain select stays at 1 because no finally
                        // block restores it.
                        throw new Exception("Aif255FpgaUpdate::UpdateAssembly() - JTAG chain latch error");
                    }   // End if... JtagChainSelect latch

                }   // End lock
            
            }
            else
            {

                base.UpdateAssembly(sourceFile);

            } // End if... m_IsProgramable

        }                                                   // End UpdateAssembly

        #endregion

        #endregion

    }
}
