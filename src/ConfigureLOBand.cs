/*
 * Chooses whether the LO band is set automatically or manually.
 */
namespace HADS
{
    public enum ConfigureLOBand
    {
        Auto,
        Manual,
    }
}
