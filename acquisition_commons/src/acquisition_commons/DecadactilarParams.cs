/*
 * Parameter type with no members, used as both the argument and the return type of
 * DecadactilarScannerManager.Acquire.
 */
namespace acquisition_commons
{
    public class DecadactilarParams
    {
    }
}
