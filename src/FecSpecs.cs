namespace HADS
{
    /// <summary>
    /// Specifications of the front-end controller, as the hardware description gives them. The
    /// YIG filter assembly finds this object by the name "FrontEndControllerSpecs".
    /// </summary>
    public class FecSpecs : LogicalMeasHW
    {
        /// <summary>Largest current (A) the controller drives into the preselector coil.</summary>
        public double MaxPreselectorCurrent;

        /// <summary>
        /// Holds only values, so there is no hardware to bind.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
        }
    }
}
