/*
 * Declares a flags enum of diff modifiers, two internal interfaces that test whether an item is
 * loaded or sits under a folder, and the public interfaces for keep-source or keep-destination,
 * rename and xlink conflict resolution.
 */
using System;

using Codice.CM.Common.Tree;
using Codice.CM.Common.Serialization;

namespace Codice.CM.Common.Merge
{
    //
    // Enum Definitions
    //

    [Flags]
    public enum DiffModifiers
    {
        None = 0,
        /// <summary>
        /// No member uses value 1, and set flags combine with |, so ReturnForApplying |
        /// UseSecuredTrees is 18.
        /// </summary>
        ReturnForApplying = 2,
        ExtendedMergeInfo = 4,
        IncludeChangedDirectories = 8,
        UseSecuredTrees = 16,
    }

    //
    // Interface Definitions
    //

    internal interface IItemLoadedChecker
    {
        bool IsItemLoaded(string path, object itemId);
    }

    internal interface IItemUnderFolderChecker
    {
        bool IsItemUnderFolder(string itemPath, object itemId, object folderItemId);
    }

    public interface IKeepSrcDstResolution
    {
        void KeepSource();
        void KeepDestination();
    }

    public interface IRenameResolution
    {
        void RenameDestination(string newName);
    }

    public interface IXlinkConflict
    {
        DiffXlinkChanged Src { get; }
        DiffXlinkChanged Dst { get; }
    }
}
