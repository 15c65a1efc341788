/*
 * Kinds of difference to apply, with fixed int values from 0 to 6, so stored numbers keep their
 * meaning.
 */
namespace Codice.Client.GameUI.Checkin.DifferencesApplier
{
    public enum OperationType : int
    {
        Added = 0,
        Changed = 1,
        Copied = 2,
        Deleted = 3,
        Moved = 4,
        Replaced = 5,
        ChangedFsProtection = 6
    }
}
