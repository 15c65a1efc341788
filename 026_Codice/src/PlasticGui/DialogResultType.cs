/*
 * Result of a dialog. Cancel is zero, so an unset value reads as Cancel.
 */
namespace PlasticGui
{
    public enum DialogResultType
    {
        Cancel,
        OK
    }
}
