namespace HADS
{
    /// <summary>
    /// The limit that each installed option lifts the hardware capabilities to, as the hardware
    /// description gives them. PathModelOptions finds this object by the name "OptionMap".
    /// </summary>
    public class OptionMap : LogicalMeasHW
    {
        #region Maximum frequencies, Hz
        public double Max503;
        public double Max504;
        public double Max506;
        public double Max507;
        public double Max508;
        public double Max513;
        public double Max526;
        public double Max532;
        public double Max540;
        public double Max543;
        public double Max544;
        public double Max550;
        #endregion

        #region IF and baseband IQ bandwidths, Hz
        public double MaxB25;
        public double MaxB40;
        public double MaxS40;
        #endregion

        #region Preamp, electronic attenuator and external reference maximum frequencies, Hz
        public double MaxP03;
        public double MaxP06;
        public double MaxP07;
        public double MaxP08;
        public double MaxP13;
        public double MaxP26;
        public double MaxP32;
        public double MaxP40;
        public double MaxP43;
        public double MaxP44;
        public double MaxP50;
        public double MaxEA3;
        public double MaxR13;
        #endregion

        #region Options that switch a capability on
        public bool FSA;
        public bool BBA;
        public bool LNP;
        #endregion

        /// <summary>
        /// Holds only values, so there is no hardware to bind.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
        }
    }
}
