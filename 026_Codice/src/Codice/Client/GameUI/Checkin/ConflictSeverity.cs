/*
 * Severity levels for a checkin conflict, declared from already applied to unsolvable.
 */
namespace Codice.Client.GameUI.Checkin
{
    public enum ConflictSeverity
    {
        AlreadyApplied,
        Warning,
        SolvableConflict,
        UnsolvableConflict
    }
}
