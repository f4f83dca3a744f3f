/*
 * Extends the wideband RF-to-IF compensator with an optional extra correction table for RFBand0
 * when the preamp is on. The public EnhanceP1Path flag must be set before Bind, which subscribes
 * to change notifications for that table only when the flag is true, and loadAllTables loads it
 * after the base tables. Apply reloads stale tables first and then picks the correction table by
 * band.
 */
namespace HADS
{
    using Agilent.Physics;
    using System;
    using System.Collections;
    using System.Text;

    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class WidebandRFtoIFCompensatorEnhanced : WidebandRFtoIFCompensator
    {
        /// <summary>
        /// Read at Bind, in Apply and at table load, so turning it on after Bind gives no change
        /// notifications for the extra table.
        /// </summary>
        public bool EnhanceP1Path;
        /// <summary>
        /// Holds the table loaded from the cal file named TableName followed by "P1_Band0"; e.g.
        /// TableName "X" gives "XP1_Band0".
        /// </summary>
        protected ArrayList correctionValueP1;

        public WidebandRFtoIFCompensatorEnhanced()
        {
            this.correctionValueP1 = new ArrayList();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            if (this.EnhanceP1Path)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("{0}P1_Band0", this.TableName);
                Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile(builder.ToString()) as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
                if (calFile != null)
                {
                    calFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.CalFileChanged);
                }
            }
        }

        /// <summary>
        /// Returns false when compensation is off or the band has no case below; otherwise returns
        /// whatever GenerateCompensation reports.
        /// </summary>
        public override bool Apply(double freq, bool preamp, MixFreqBandRouteSelectEnum band, ArraySegment<double> freqPoints)
        {
            bool applied = false;
            if (this.m_CompensationState)
            {
                // Reloading first makes the lookup use freshly loaded tables rather than ones
                // marked stale.
                if (this.m_tablesStale)
                {
                    this.loadAllTables();
                }
                switch (band)
                {
                    case MixFreqBandRouteSelectEnum.RFBand0:
                        // The extra table is used only for RFBand0 with both the flag and the
                        // preamp on; the preamp alone still uses table 0.
                        if (this.EnhanceP1Path && preamp)
                        {
                            applied = this.GenerateCompensation(freq, freqPoints, this.correctionValueP1);
                        }
                        else
                        {
                            applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[0]);
                        }
                        break;

                    case MixFreqBandRouteSelectEnum.UWBand1:
                        applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[1]);
                        break;

                    case MixFreqBandRouteSelectEnum.UWBand2:
                        applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[2]);
                        break;

                    case MixFreqBandRouteSelectEnum.UWBand3:
                        applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[3]);
                        break;

                    case MixFreqBandRouteSelectEnum.UWBand4:
                        applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[4]);
                        break;

                    case MixFreqBandRouteSelectEnum.UWBand5:
                        applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[5]);
                        break;

                    case MixFreqBandRouteSelectEnum.UWBand6:
                        applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[6]);
                        break;

                    // ExMxBandX1 and ExMxBandX2 share table 7.
                    case MixFreqBandRouteSelectEnum.ExMxBandX1:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                        applied = this.GenerateCompensation(freq, freqPoints, this.correctionValues[7]);
                        break;
                }
            }
            return applied;
        }

        protected override void loadAllTables()
        {
            base.loadAllTables();
            if (this.EnhanceP1Path)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("{0}P1_Band0", this.TableName);
                Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile(builder.ToString()) as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
                if (calFile != null)
                {
                    // If the cal file is missing, correctionValueP1 is not reloaded and keeps
                    // whatever it held.
                    this.loadTable(calFile, this.correctionValueP1);
                }
            }
        }
    }
}
