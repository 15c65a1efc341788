/*
 * Classifies a ChangeInfo through static checks: each one reads a single property, tests it
 * against null, or passes the change's ChangeTypes together with a flag mask to
 * ChangeTypesOperator. GetType turns the revision data type into a short tag.
 */
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class ChangeInfoType
    {
        public static bool HasDiffInfo(ChangeInfo changeInfo)
        {
            // Directories and xlinks are excluded, so only other entries report diff info; this
            // reads the IsXlink property, unlike IsXLink below, which tests ClientXLink.
            return !changeInfo.IsXlink &&
                   !changeInfo.IsDirectory;
        }

        public static bool IsXLink(ChangeInfo changeInfo)
        {
            return changeInfo.ClientXLink != null;
        }

        public static bool IsControlled(ChangeInfo changeInfo)
        {
            return changeInfo.RevInfo != null;
        }

        public static bool IsLocalChange(ChangeInfo changeInfo)
        {
            // Ignored and Private entries count as local changes here, alongside local deletions,
            // content changes and local moves.
            return ChangeTypesOperator.ContainsAny(
                changeInfo.ChangeTypes, ChangeTypes.Private |
                    ChangeTypes.LocallyDeleted | ChangeTypes.Changed |
                    ChangeTypes.LocallyMoved | ChangeTypes.Ignored);
        }

        public static bool IsAdded(ChangeInfo changeInfo)
        {
            // Private entries are included with Added in the mask.
            return ChangeTypesOperator.ContainsAny(
                changeInfo.ChangeTypes, ChangeTypes.Private |
                    ChangeTypes.Added);
        }

        public static bool IsMoved(ChangeInfo changeInfo)
        {
            return ChangeTypesOperator.ContainsAny(
                changeInfo.ChangeTypes, ChangeTypes.LocallyMoved |
                    ChangeTypes.Moved);
        }

        public static bool IsDeleted(ChangeInfo changeInfo)
        {
            return ChangeTypesOperator.ContainsAny(
                changeInfo.ChangeTypes, ChangeTypes.Deleted |
                    ChangeTypes.LocallyDeleted);
        }

        public static bool IsIgnored(ChangeInfo changeInfo)
        {
            return ChangeTypesOperator.AreAllSet(
                changeInfo.ChangeTypes, ChangeTypes.Ignored);
        }

        public static bool IsPrivate(ChangeInfo changeInfo)
        {
            return ChangeTypesOperator.AreAllSet(
                changeInfo.ChangeTypes, ChangeTypes.Private);
        }

        public static bool IsHiddenChanged(ChangeInfo changeInfo)
        {
            return ChangeTypesOperator.AreAllSet(
                changeInfo.ChangeTypes, ChangeTypes.HiddenChanged);
        }

        public static string GetType(ChangeInfo changeInfo)
        {
            // Text, binary, directory and symlink map to txt, bin, dir and lnk; any other revision
            // type falls to the default and is reported as bin.
            switch (changeInfo.DataType)
            {
                case EnumRevisionType.enTextFile:
                    return "txt";
                case EnumRevisionType.enBinaryFile:
                    return "bin";
                case EnumRevisionType.enDirectory:
                    return "dir";
                case EnumRevisionType.enSymLink:
                    return "lnk";
                default:
                    return "bin";
            }
        }

        public static bool IsUnresolvedXLink(ChangeInfo changeInfo)
        {
             // Checks ClientXLink for null first, so a change with no xlink returns false instead
             // of throwing.
             return changeInfo.ClientXLink != null
                 && changeInfo.ClientXLink.IsUnresolved;
        }
    }
}
