namespace Codice.Client.Commands.Matcher
{
    /// <summary>
    /// This holds the format of the .plastic_rules files (restricted rules)
    /// so the client commands of the profiles can be readable
    /// </summary>
    public static class StoredRulesFormat
    {
        /// <summary>
        /// This is the older spelling of the workspace variable in rules files.
        /// </summary>
        public const string OLD_CURRENT_WORKSPACE_VARIABLE = "$workspace";
        public const char CURRENT_WORKSPACE_VARIABLE = '/';
        /// <summary>
        /// Lines that start with # are comments.
        /// </summary>
        public const char COMMENT_PREFIX = '#';
    }
}
