/*
 * Bitwise tests and edits on ChangeTypes flag sets, several of them usable as extension methods.
 */
namespace Codice.Client.Commands
{
    public static class ChangeTypesOperator
    {
        public static bool IsEmpty(ChangeTypes types)
        {
            return types == ChangeTypes.None;
        }

        public static bool AreEquals(ChangeTypes types, ChangeTypes matchTo)
        {
            return types == matchTo;
        }

        /// <summary>
        /// True only when every bit of matchTo is set; an empty matchTo always gives true.
        /// </summary>
        public static bool AreAllSet(this ChangeTypes types, ChangeTypes matchTo)
        {
            return (types & matchTo) == matchTo;
        }

        /// <summary>
        /// True when the two sets share at least one bit; an empty matchTo always gives false.
        /// </summary>
        public static bool ContainsAny(this ChangeTypes types, ChangeTypes matchTo)
        {
            return (types & matchTo) != 0;
        }

        /// <summary>
        /// True when types holds a flag outside matchTo; e.g. Changed|Moved checked against Moved
        /// gives true, while Moved alone gives false.
        /// </summary>
        public static bool ContainsOther(this ChangeTypes types, ChangeTypes matchTo)
        {
            return ((types & ~matchTo)) != 0;
        }

        public static ChangeTypes GetCommon(ChangeTypes types1, ChangeTypes types2)
        {
            return types1 & types2;
        }

        public static ChangeTypes RemoveTypes(ChangeTypes types, ChangeTypes typesToRemove)
        {
            return types & ~typesToRemove;
        }
    }
}
