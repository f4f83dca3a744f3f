// Stand-in for the native EEPROM header record (outside HADS): the identity strings of a board
// EEPROM, taken from the device file.
namespace HADS
{
    public class ManagedEepromHeader
    {
        public ManagedEepromHeader(string headerString, string hardwareIdString, string assemblyName)
        {
            HeaderString = headerString;
            HardwareIdString = hardwareIdString;
            AssemblyName = assemblyName;
        }

        public string HeaderString { get; private set; }
        public string HardwareIdString { get; private set; }
        public string AssemblyName { get; private set; }
    }
}
