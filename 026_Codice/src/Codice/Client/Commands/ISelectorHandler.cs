/*
 * Contract for a workspace's selector. It sets the selector from text, reads the selector or its
 * text back, and switches it through entries. It also resolves the target changeset, repository,
 * spec and branch from either a workspace or a selector. The Get...Content members load tree
 * content for a cm path, shaped by SelectorFlags, and the cloaked forms also take a cloaked rules
 * loader.
 */
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Serialization;

namespace Codice.Client.Commands
{
    public interface ISelectorHandler
    {
        WorkspaceSelector SetSelector(
            WorkspaceInfo wkInfo,
            string selectorText);

        WorkspaceSelector GetSelector(WorkspaceInfo wkInfo, bool bEquivalent);

        WorkspaceSelector GetSelectorFromText(string selectorText, bool bEquiv);

        string GetSelectorText(WorkspaceInfo wkInfo);

        string SwitchWorkspaceSelector(
            WorkspaceInfo wkInfo,
            SwitchToSelectorEntry[] entries);

        /// <summary>
        /// Target lookups come in pairs. One form takes the WorkspaceInfo; the other takes a
        /// WorkspaceSelector already in hand, such as one returned by GetSelector or SetSelector.
        /// </summary>
        long GetTargetChangeset(WorkspaceInfo wkInfo);

        long GetTargetChangeset(WorkspaceSelector selector);

        RepositoryInfo GetTargetRepInfo(WorkspaceInfo wkInfo);

        RepositoryInfo GetTargetRepInfo(WorkspaceSelector selector);

        RepositorySpec GetTargetRepSpec(WorkspaceSelector selector);

        BranchInfo GetTargetBranchInfo(WorkspaceSelector selector);

        TreeContent GetSelectorContent(
            string selectorText,
            string cmPath,
            SelectorFlags flags);

        TreeContent GetWorkspaceSelectorContent(
            WorkspaceInfo wkInfo,
            string cmPath,
            SelectorFlags flags);

        TreeContent GetWorkspaceSelectorCloakedContent(
            WorkspaceInfo wkInfo,
            string cmPath,
            SelectorFlags flags,
            ICloakedRulesLoader cloakedRulesLoader);

        /// <summary>
        /// Differs from the overload above only by the added WorkspaceSelector parameter, placed
        /// before the cm path.
        /// </summary>
        TreeContent GetWorkspaceSelectorCloakedContent(
            WorkspaceInfo wkInfo,
            WorkspaceSelector selector,
            string cmPath,
            SelectorFlags flags,
            ICloakedRulesLoader cloakedRulesLoader);

        RevisionInfo WkGetSelectorRevisionInfo(string path);

        RevisionInfoArray WkGetSelectorRevisionInfo(string[] paths);

        RepositoryInfo GetSelectorRepository(string repository);

        void UpdateSelectorChangeset(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            long previousChangeset,
            long newChangeset);

        RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo);
    }

    /// <summary>
    /// Flags for the selector content calls, stored in a byte. Only bit 1 is defined, and it has
    /// three names.
    /// </summary>
    [System.Flags]
    public enum SelectorFlags : byte
    {
        None = 0,
        /// <summary>
        /// Recursive, F_ObjectTreeRecursive and READ_ALSO_CHANGED all equal 1. Passing any of them
        /// sets the same bit, so a test for one is also true for the others.
        /// </summary>
        Recursive = 1,
        // The name the selector solver tests the recursive bit under.
        F_ObjectTreeRecursive = Recursive,
        // Passed by the update when it reads the workspace selector's content: the whole tree,
        // which the selector solver loads for the recursive bit.
        READ_ALSO_CHANGED = Recursive
    }                     

    /// <summary>
    /// Options for setting a selector. SkipCheckChanges is the only bit defined besides None.
    /// </summary>
    [System.Flags]
    public enum SetSelectorFlags
    {
        None = 0,
        SkipCheckChanges = 1
    }
}
