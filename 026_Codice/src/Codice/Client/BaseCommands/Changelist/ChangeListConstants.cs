namespace Codice.Client.BaseCommands.Changelist
{
    /// <summary>
    /// Names and texts of changelists. The built-in changelists (the default one, the one of
    /// changes coming from a merge and the one of hidden changes) own their names: a user-defined
    /// changelist may not take one of them, in any casing (ReservedNames).
    /// </summary>
    public static class ChangeListConstants
    {
        public const string DEFAULT_CHANGELIST_NAME = "Default";
        public const string MERGE_CHANGELIST_NAME = "Merge";
        public const string HIDDEN_CHANGES_CHANGELIST_NAME = "Hidden Changes";

        /// <summary>
        /// Printed in place of a changelist's description when it has none.
        /// </summary>
        public const string EMPTY_DESCRIPTION = "<empty>";

        /// <summary>
        /// Printed after the description of a built-in changelist.
        /// </summary>
        public const string BUILT_IN = "built-in";

        public static readonly string[] ReservedNames = new string[] {
            DEFAULT_CHANGELIST_NAME,
            MERGE_CHANGELIST_NAME,
            HIDDEN_CHANGES_CHANGELIST_NAME };
    }
}
