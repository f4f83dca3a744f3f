/*
 * Chooses whether reference selection is automatic or manual.
 */
namespace HADS
{
    public enum ConfigureRefSelect
    {
        Auto,
        Manual,
    }
}
