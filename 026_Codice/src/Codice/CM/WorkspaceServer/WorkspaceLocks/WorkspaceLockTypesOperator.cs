/*
 * Bitwise set operations on WorkspaceLockTypes values treated as byte flags, which WorkspaceLock
 * uses to add, remove and test lock types.
 */
namespace Codice.CM.WorkspaceServer.WorkspaceLocks
{
    internal static class WorkspaceLockTypesOperator
    {
        internal static bool ContainsAll(
            WorkspaceLockTypes types, WorkspaceLockTypes matchTo)
        {
            // For example, types 0b011 and matchTo 0b010 give 0b010, so the result is true; a
            // matchTo of None always gives true.
            return ((byte)types & (byte)matchTo) == (byte)matchTo;
        }

        internal static bool ContainsAny(
            WorkspaceLockTypes types, WorkspaceLockTypes matchTo)
        {
            return ((byte)types & (byte)matchTo) != (byte)0;
        }

        internal static WorkspaceLockTypes GetMissingTypes(
            WorkspaceLockTypes types, WorkspaceLockTypes newTypes)
        {
            // Returns the flags requested but not yet held; for example, types 0b001 and newTypes
            // 0b011 give 0b010.
            return (WorkspaceLockTypes)(byte)(newTypes & ~types);
        }

        internal static WorkspaceLockTypes RemoveTypes(
            WorkspaceLockTypes types, WorkspaceLockTypes typesToRemove)
        {
            return (WorkspaceLockTypes)(byte)(types & ~typesToRemove);
        }

        internal static WorkspaceLockTypes AddTypes(
            WorkspaceLockTypes types, WorkspaceLockTypes typesToAdd)
        {
            return (WorkspaceLockTypes)(byte)(types | typesToAdd);
        }

        internal static bool IsEmpty(WorkspaceLockTypes types)
        {
            return types == WorkspaceLockTypes.None;
        }
    }
}
