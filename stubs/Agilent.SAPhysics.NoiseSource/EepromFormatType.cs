// Stand-in for the noise-source definitions of the outside framework (not part of HADS): how the
// calibration data in a smart noise source's EEPROM is laid out.
namespace Agilent.SAPhysics.NoiseSource
{
    public enum EepromFormatType
    {
        None,
        Vcal,
        File
    }
}
