/*
 * Applies workspace local changes (changed and locally deleted items, and local moves when move
 * matching is enabled) through ApplyLocalChangesCmdImpl. Every entry point builds its options in
 * BuildOptions. The in-memory variants run inside a main workspace transaction. They read the
 * resulting changes tree (and, for Gluon, the local configuration tree) while the changes are
 * applied, then roll the transaction back whenever anything was applied. The other entry points
 * apply changes without opening a transaction here.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Tree;
using Codice.Client.GameUI.Trees;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace Codice.Client.BaseCommands.Merge
{
    public static class ApplyWorkspaceLocalChanges
    {
        /// <summary>
        /// Snapshot returned to the find-merge caller. Empty carries null for both fields, which is
        /// also what it holds when nothing is known.
        /// </summary>
        public class ResultForFindMerge
        {
            public readonly List<ChangeInfo> AppliedChanges;
            public readonly TreeChangedNode ChangedTree;

            public static ResultForFindMerge Empty =
                new ResultForFindMerge(null, null);

            public ResultForFindMerge(
                List<ChangeInfo> appliedChanges,
                TreeChangedNode changedTree)
            {
                AppliedChanges = appliedChanges;
                ChangedTree = changedTree;
            }
        }

        /// <summary>
        /// Like ResultForFindMerge but also carries the local configuration tree. The constructor
        /// takes the local tree before the changed tree, unlike the field order.
        /// </summary>
        public class ResultForGluon
        {
            public readonly List<ChangeInfo> AppliedChanges;
            public readonly TreeChangedNode ChangedTree;
            public readonly ConfigurationTreeNode LocalTree;

            public static readonly ResultForGluon Empty =
                new ResultForGluon(null, null, null);

            public ResultForGluon(
                List<ChangeInfo> appliedChanges,
                ConfigurationTreeNode localTree,
                TreeChangedNode changedTree)
            {
                AppliedChanges = appliedChanges;
                ChangedTree = changedTree;
                LocalTree = localTree;
            }
        }

        /// <summary>
        /// Opens the transaction before applying, so the changes tree read in the try block
        /// reflects the applied changes. The finally block then undoes or commits the transaction,
        /// depending on what was applied.
        /// </summary>
        public static ResultForFindMerge ApplyInMemoryForFindMerge(
            WorkspaceInfo wkInfo,
            MovedMatchingOptions movedMatchingOptions)
        {
            // Stays null if ApplyInMemory throws, which makes the completion step commit rather
            // than roll back.
            ApplyLocalChangesResult result = null;

            TransactionManager.Get().CreateMainWorkspaceTransaction(
                wkInfo, LockingOperationType.ApplyLocalChanges);

            try
            {
                result = ApplyInMemory(wkInfo, movedMatchingOptions);

                return new ResultForFindMerge(
                    result.AppliedChanges,
                    CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo));
            }
            finally
            {
                CommpleteWorkspaceTransactionForApplyChanges(
                    wkInfo, result);
            }
        }

        /// <summary>
        /// Same transaction pattern as the find-merge variant, additionally loading the local
        /// configuration tree before the rollback.
        /// </summary>
        public static ResultForGluon ApplyInMemoryForGluon(
            WorkspaceInfo wkInfo,
            MovedMatchingOptions movedMatchingOptions)
        {
            ApplyLocalChangesResult result = null;

            TransactionManager.Get().CreateMainWorkspaceTransaction(
                wkInfo, LockingOperationType.ApplyLocalChanges);

            try
            {
                result = ApplyInMemory(wkInfo, movedMatchingOptions);

                return new ResultForGluon(
                    result.AppliedChanges,
                    LocalConfigurationTreeLoader.GetLocalTree(wkInfo),
                    CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo));
            }
            finally
            {
                CommpleteWorkspaceTransactionForApplyChanges(
                    wkInfo, result);
            }
        }

        /// <summary>
        /// Applies an explicit list of changes with failed checkouts not ignored and without
        /// temporary-undo marking. No transaction is opened here.
        /// </summary>
        public static void ApplyForProcessMerge(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> changeInfos,
            MovedMatchingOptions movedMatchingOptions)
        {
            ApplyLocalChangesCmdImpl cmd = new ApplyLocalChangesCmdImpl(wkInfo, null);

            ApplyLocalChangesOptions commandOptions =
                BuildOptions(movedMatchingOptions, false, false);

            cmd.ApplyChanges(changeInfos, commandOptions);
        }

        /// <summary>
        /// Returns true only when at least one path was applied. A null result, null AppliedPaths
        /// or zero applied paths all give false. ignoredErrors is null when the command returned no
        /// result.
        /// </summary>
        public static bool ApplyForGluon(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> changeInfos,
            MovedMatchingOptions movedMatchingOptions,
            out List<ItemError> ignoredErrors)
        {
            ApplyLocalChangesCmdImpl cmd =
                new ApplyLocalChangesCmdImpl(wkInfo, null);

            ApplyLocalChangesOptions commandOptions =
                BuildOptions(movedMatchingOptions, true, false);

            ApplyLocalChangesResult result = cmd.ApplyChanges(
                changeInfos, commandOptions);

            ignoredErrors = result == null ? null : result.IgnoredErrors;

            if (result == null ||
                result.AppliedPaths == null ||
                result.AppliedPaths.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Scans and applies the whole workspace with the caller's failed-checkout setting. The
        /// command's result is discarded.
        /// </summary>
        public static void Apply(
            WorkspaceInfo wkInfo,
            MovedMatchingOptions movedMatchingOptions,
            bool bIgnoreFailedCOs)
        {
            ApplyLocalChangesOptions commandOptions =
                BuildOptions(movedMatchingOptions, bIgnoreFailedCOs, false);

            DoApply(wkInfo, movedMatchingOptions, commandOptions);
        }

        /// <summary>
        /// Marks the changes as temporary to undo, which pairs with the rollback done by the
        /// in-memory callers.
        /// </summary>
        static ApplyLocalChangesResult ApplyInMemory(
            WorkspaceInfo wkInfo,
            MovedMatchingOptions movedMatchingOptions)
        {
            return DoApply(
                wkInfo, movedMatchingOptions,
                BuildOptions(movedMatchingOptions, false, true));
        }

        static ApplyLocalChangesResult DoApply(
            WorkspaceInfo wkInfo,
            MovedMatchingOptions movedMatchingOptions,
            ApplyLocalChangesOptions applyLocalOptions)
        {
            ApplyLocalChangesCmdImpl cmd =
                new ApplyLocalChangesCmdImpl(wkInfo, null);

            // The scan always finds changed and locally deleted items, starting from the workspace
            // root path.
            WorkspaceStatusOptions statusOptions =
                WorkspaceStatusOptions.FindChanged |
                WorkspaceStatusOptions.FindLocallyDeleted;

            // Local moves are calculated only when move matching allows more than zero changes per
            // unit. BuildOptions uses the same test to add LocallyMoved to the types to apply, so
            // moves are both detected and applied, or neither.
            if (movedMatchingOptions != null &&
                movedMatchingOptions.AllowedChangesPerUnit > 0)
                statusOptions = statusOptions |
                    WorkspaceStatusOptions.CalculateLocalMoves;

            return cmd.ApplyLocalChanges(
                new List<string>() { wkInfo.ClientPath },
                statusOptions, applyLocalOptions);
        }

        /// <summary>
        /// Dependencies are always included. Null matching options are replaced by a default
        /// MovedMatchingOptions instance, so the command never receives null.
        /// </summary>
        static ApplyLocalChangesOptions BuildOptions(
            MovedMatchingOptions movedMatchingOptions,
            bool ignoreFailedCheckouts,
            bool bTmpChangesToUndo)
        {
            ApplyLocalChangesOptions options = new ApplyLocalChangesOptions();

            options.bIgnoreFailedCOs = ignoreFailedCheckouts;
            options.bIncludeDependencies = true;
            options.bTmpChangesToUndo = bTmpChangesToUndo;
            options.MatchingOptions = movedMatchingOptions ?? new MovedMatchingOptions();
            options.Operation = DependenciesOperation.ApplyLocalChanges;
            options.TypesToApply = ChangeTypes.LocallyDeleted | ChangeTypes.Changed;

            if (movedMatchingOptions != null &&
                movedMatchingOptions.AllowedChangesPerUnit > 0)
                options.TypesToApply =
                    options.TypesToApply | ChangeTypes.LocallyMoved;

            return options;
        }

        /// <summary>
        /// If any change was applied, the transaction is rolled back. If none was, or the result is
        /// null, it is committed.
        /// </summary>
        static void CommpleteWorkspaceTransactionForApplyChanges(
            WorkspaceInfo wkInfo, ApplyLocalChangesResult result)
        {
            if (result != null &&
                result.AppliedChanges != null &&
                result.AppliedChanges.Count > 0)
            {
                TransactionManager.Get().RollbackMainWorkspaceTransaction(wkInfo);
                return;
            }

            TransactionManager.Get().CommitMainWorkspaceTransaction(wkInfo);
        }
    }
}
