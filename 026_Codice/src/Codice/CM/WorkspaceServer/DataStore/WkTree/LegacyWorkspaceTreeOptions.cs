/*
 * Maps a legacy workspace tree format version byte to a set of Options flags and offers one test
 * per flag. The legacy reader uses these tests to decide which optional fields each record
 * contains. Each upgrade constant is the first version that carries its feature;
 * FailWithTransformerRules is the exception and is set for versions below 7.
 */
namespace Codice.CM.WorkspaceServer.DataStore.WkTree
{
    public static class LegacyWorkspaceTreeOptions
    {
        public static bool IsLocalInfoEnabled(Options options)
        {
            return (options & Options.FileLocalInfo) == Options.FileLocalInfo;
        }

        public static bool AreXlinkExpansionRulesNeeded(Options options)
        {
            return (options & Options.XlinkExpansionRules) == Options.XlinkExpansionRules;
        }

        public static bool IsTransformedRulesVersion(Options options)
        {
            return (options & Options.TransformerRules) == Options.TransformerRules;
        }

        public static bool AreRepositoryModulesNeeded(Options options)
        {
            return (options & Options.RepositoryModules) == Options.RepositoryModules;
        }

        public static bool IsWorkspaceFsProtectionNeeded(Options options)
        {
            return (options & Options.WkFsProtection) == Options.WkFsProtection;
        }

        public static bool NeedFailWithTransformerRules(Options options)
        {
            return (options & Options.FailWithTransformerRules) == Options.FailWithTransformerRules;
        }

        /// <summary>
        /// Example: version 6 sets XlinkExpansionRules, TransformerRules, RepositoryModules and
        /// FileLocalInfo, plus FailWithTransformerRules because 6 is below 7, giving 31. Version 8
        /// drops the fail flag and adds WkFsProtection, giving 47. Version 2 gives only
        /// FailWithTransformerRules.
        /// </summary>
        public static Options GetOptionsFromVersion(byte version)
        {
            Options result = Options.None;

            if (version >= EXPANSION_RULES_UPGRADE)
                result |= Options.XlinkExpansionRules;

            if (version >= TRANSFORMER_RULES_UPGRADE)
                result |= Options.TransformerRules;

            if (version >= REPOSITORY_MODULES_UPGRADE)
                result |= Options.RepositoryModules;

            if (version >= FILE_LOCAL_INFO_UPGRADE)
                result |= Options.FileLocalInfo;

            if (version < NEW_MOUNT_POINT_ID_FORMAT_UPGRADE)
                result |= Options.FailWithTransformerRules;

            if (version >= WK_FS_PROTECTION_UPGRADE)
                result |= Options.WkFsProtection;

            return result;
        }

        /// <summary>
        /// Each option is a separate bit, so GetOptionsFromVersion can combine them with | and the
        /// tests above can check each one alone.
        /// </summary>
        [System.Flags]
        public enum Options
        {
            None = 0,
            XlinkExpansionRules = 1 << 0,
            TransformerRules = 1 << 1,
            RepositoryModules = 1 << 2,
            FileLocalInfo = 1 << 3,
            FailWithTransformerRules = 1 << 4,
            WkFsProtection = 1 << 5
        }

        // start upgrade values
        internal const byte EXPANSION_RULES_UPGRADE = 3;
        internal const byte TRANSFORMER_RULES_UPGRADE = 4;
        internal const byte REPOSITORY_MODULES_UPGRADE = 5;
        internal const byte FILE_LOCAL_INFO_UPGRADE = 6;
        internal const byte NEW_MOUNT_POINT_ID_FORMAT_UPGRADE = 7;
        public const byte WK_FS_PROTECTION_UPGRADE = 8;
        // end upgrade values
    }
}
