/*
 * Does the work of applying local changes. It first narrows the requested change types, then finds
 * matching changes under the given paths and checks them for dependencies on other pending
 * changes. The final list goes to LocalChangesApplier. Changes come from a per-path status scan
 * when only content changes are requested for fewer than ten paths; otherwise they come from a
 * full workspace status that is split into selected changes and dependency candidates. If
 * dependencies exist and including them is not allowed, the result holds only those dependencies
 * and nothing is applied. Otherwise the dependent changes join the selection.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.FsNodeReaders;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Carries the caller's settings; the impl narrows TypesToApply in place to the types it
    /// supports.
    /// </summary>
    public class ApplyLocalChangesOptions
    {
        public ChangeTypes TypesToApply;
        public MovedMatchingOptions MatchingOptions;
        public bool bIncludeDependencies;
        /// <summary>
        /// When both flags are set, bTmpChangesToUndo takes precedence over bIgnoreFailedCOs in
        /// choosing the applier mode.
        /// </summary>
        public bool bTmpChangesToUndo;
        /// <summary>
        /// Picks the dependency checker; only the four operations handled in GetDependenciesChecker
        /// are accepted.
        /// </summary>
        public DependenciesOperation Operation;
        internal bool bIgnoreFailedCOs;
        internal bool bProcessSymlinks;
    }

    /// <summary>
    /// Any field can be null: early exits return an empty result, and a dependency stop fills only
    /// Dependencies.
    /// </summary>
    public class ApplyLocalChangesResult
    {
        public List<ChangeInfo> AppliedChanges;
        public List<string> AppliedPaths;
        public List<string> SkippedLocks;
        public List<ChangeDependencies<ChangeInfo>> Dependencies;
        public List<ItemError> IgnoredErrors;
    }

    public class ApplyLocalChangesCmdImpl : CmdImpl
    {
        /// <summary>
        /// Below this many paths, a request for content changes only scans the given paths instead
        /// of the whole workspace. For example, 9 paths use the per-path scan and 10 use the full
        /// scan.
        /// </summary>
        public const int CHANGED_PATHS_LIMIT_FOR_FULL_WK_SEARCH = 10;

        public ApplyLocalChangesCmdImpl(
            WorkspaceInfo wkInfo, ICmdNotifier notifier) : base(notifier)
        {
            mWkInfo = wkInfo;
        }

        public ApplyLocalChangesResult ApplyLocalChanges(
            List<string> paths,
            ApplyLocalChangesOptions options)
        {
            return ApplyLocalChanges(paths, WorkspaceStatusOptions.None, options);
        }

        /// <summary>
        /// Null or empty paths, a type set with nothing supported, or no matching change each
        /// return an empty result before dependencies are checked.
        /// </summary>
        public ApplyLocalChangesResult ApplyLocalChanges(
            List<string> paths,
            WorkspaceStatusOptions statusOptions,
            ApplyLocalChangesOptions options)
        {
            if (paths == null || paths.Count == 0)
                return new ApplyLocalChangesResult();

            // Intersects the requested types with the supported ones and writes the result back
            // into the caller's options. For example, Added|Changed becomes Changed.
            options.TypesToApply = ChangeTypesOperator.GetCommon(
                options.TypesToApply,
                ChangeTypes.Private |
                ChangeTypes.LocallyDeleted |
                ChangeTypes.Changed |
                ChangeTypes.LocallyMoved |
                ChangeTypes.Ignored);

            if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
                return new ApplyLocalChangesResult();

            CalculateChanges(
                paths, statusOptions, options,
                out List<ChangeInfo> selectedChanges,
                out List<ChangeInfo> dependenciesCandidates);

            if (selectedChanges == null || selectedChanges.Count == 0)
                return new ApplyLocalChangesResult();

            List<ChangeDependencies<ChangeInfo>> dependencies = GetDependencies(
                selectedChanges, dependenciesCandidates, options);

            // False means dependencies exist but may not be included, so the call stops before
            // applying anything.
            if (!HandleDependencies(selectedChanges, dependencies, options))
            {
                return new ApplyLocalChangesResult
                {
                    Dependencies = dependencies,
                };
            }

            // At this point selectedChanges may also hold the dependency changes that
            // HandleDependencies appended.
            return ApplyChanges(selectedChanges, options);
        }

        /// <summary>
        /// Appends to paths every applied path that IsContainedOnPaths does not match against the
        /// list. Because paths grows during the loop, an applied path matching one added earlier is
        /// skipped. A null appliedPaths leaves paths unchanged.
        /// </summary>
        internal void AddNotIncludedPaths(IList<string> appliedPaths, IList<string> paths)
        {
            if (appliedPaths == null)
                return;

            foreach (string appliedPath in appliedPaths)
            {
                if (IsContainedOnPaths(appliedPath, paths))
                    continue;

                paths.Add(appliedPath);
            }
        }

        /// <summary>
        /// Repeats the type narrowing, so callers who pass their own selected changes get the same
        /// filtering. AppliedChanges echoes the given list, while AppliedPaths, SkippedLocks and
        /// IgnoredErrors come from the applier result.
        /// </summary>
        public ApplyLocalChangesResult ApplyChanges(
            List<ChangeInfo> selectedChanges,
            ApplyLocalChangesOptions options)
        {
            if (selectedChanges == null || selectedChanges.Count == 0)
                return new ApplyLocalChangesResult();

            options.TypesToApply = ChangeTypesOperator.GetCommon(
                options.TypesToApply,
                ChangeTypes.Private |
                ChangeTypes.LocallyDeleted |
                ChangeTypes.Changed |
                ChangeTypes.LocallyMoved |
                ChangeTypes.Ignored);

            if (ChangeTypesOperator.IsEmpty(options.TypesToApply))
                return new ApplyLocalChangesResult();

            LocalChangesApplierMode applierMode = GetApplierMode(options);

            LocalChangesApplier<ChangeInfo> applier =
                new LocalChangesApplier<ChangeInfo>(
                    mWkInfo,
                    applierMode,
                    new ChangeInfoConverter(),
                    new ChangeInfoUpdater());

            LocalChangesApplierResult result = applier.ApplyLocalChanges(
                selectedChanges, options.TypesToApply, false);

            return new ApplyLocalChangesResult
            {
                AppliedPaths = result.PendingChangesPaths,
                SkippedLocks = result.SkippedLocks,
                IgnoredErrors = result.IgnoredErrors,
                AppliedChanges = selectedChanges
            };
        }

        static LocalChangesApplierMode GetApplierMode(ApplyLocalChangesOptions options)
        {
            if (options.bTmpChangesToUndo)
                return LocalChangesApplierMode.TmChangesToUndo;

            if (options.bIgnoreFailedCOs)
                return LocalChangesApplierMode.IgnoreFailedCOs;

            return LocalChangesApplierMode.Standard;
        }

        bool HandleDependencies(
            IList<ChangeInfo> selectedChanges,
            IList<ChangeDependencies<ChangeInfo>> dependencies,
            ApplyLocalChangesOptions options)
        {
            if (dependencies == null || dependencies.Count == 0)
                return true;

            if (!options.bIncludeDependencies)
                return false;

            // Dependencies are appended into the selected list itself, so the later apply step and
            // the returned AppliedChanges include them.
            foreach (ChangeDependencies<ChangeInfo> dependency in dependencies)
            {
                foreach (ChangeInfo dependencyChange in dependency.Dependencies)
                    selectedChanges.Add(dependencyChange);
            }

            return true;
        }

        /// <summary>
        /// dependenciesCandidates is null after the per-path scan, since no other workspace changes
        /// were collected there.
        /// </summary>
        List<ChangeDependencies<ChangeInfo>> GetDependencies(
            List<ChangeInfo> selectedChanges,
            List<ChangeInfo> dependenciesCandidates,
            ApplyLocalChangesOptions options)
        {
            ChangesDependenciesFinder<ChangeInfo> dependenciesFinder =
                new ChangesDependenciesFinder<ChangeInfo>(
                    GetDependenciesChecker(options.Operation), new ChangeInfoConverter());

            return dependenciesFinder.GetDependencies(selectedChanges, dependenciesCandidates);
        }

        /// <summary>
        /// Checkin and Shelve share one checker; any value other than the four listed throws
        /// NotSupportedException.
        /// </summary>
        IChangesDependenciesChecker GetDependenciesChecker(DependenciesOperation type)
        {
            switch (type)
            {
                case DependenciesOperation.ApplyLocalChanges:
                    return new ApplyLocalChangesDependenciesChecker();
                case DependenciesOperation.Checkin:
                case DependenciesOperation.Shelve:
                    return new CheckinChangesDependenciesChecker();
                case DependenciesOperation.UndoCheckout:
                    return new UndoChangesDependenciesChecker();
                default:
                    throw new NotSupportedException();
            }
        }

        void CalculateChanges(
            List<string> paths,
            WorkspaceStatusOptions statusOptions,
            ApplyLocalChangesOptions options,
            out List<ChangeInfo> selectedChanges,
            out List<ChangeInfo> dependenciesCandidates)
        {
            // Fast path: only Changed is requested and there are fewer than
            // CHANGED_PATHS_LIMIT_FOR_FULL_WK_SEARCH paths. Any other requested type forces the
            // full scan, which is the only place where privates, local deletions and local moves
            // are requested from the status.
            if (!ChangeTypesOperator.ContainsOther(
                options.TypesToApply, ChangeTypes.Changed) &&
                (paths.Count < CHANGED_PATHS_LIMIT_FOR_FULL_WK_SEARCH))
            {
                dependenciesCandidates = null;
                selectedChanges = GetChangedChangesOneByOne(
                    paths, options.bProcessSymlinks);
                return;
            }

            List<ChangeInfo> workspaceChanges = GetWorkspaceChanges(
                statusOptions, options);

            ClassifyChanges(
                workspaceChanges,
                paths,
                options.TypesToApply,
                out selectedChanges,
                out dependenciesCandidates);
        }

        /// <summary>
        /// Each change lands in exactly one list. It is selected when it has an allowed type and
        /// lies under a given path; otherwise it becomes a dependency candidate, and that includes
        /// allowed-type changes outside the paths.
        /// </summary>
        void ClassifyChanges(
            List<ChangeInfo> changes,
            IList<string> paths,
            ChangeTypes allowedTypes,
            out List<ChangeInfo> selectedChanges,
            out List<ChangeInfo> dependenciesCandidates)
        {
            selectedChanges = new List<ChangeInfo>();
            dependenciesCandidates = new List<ChangeInfo>();

            if (changes == null || changes.Count == 0)
                return;

            foreach (ChangeInfo change in changes)
            {
                if (IsSelectedChange(change, paths, allowedTypes))
                {
                    selectedChanges.Add(change);
                    continue;
                }

                dependenciesCandidates.Add(change);
            }
        }

        bool IsSelectedChange(
            ChangeInfo change,
            IList<string> paths,
            ChangeTypes allowedTypes)
        {
            if (!ChangeTypesOperator.ContainsAny(change.ChangeTypes, allowedTypes))
                return false;

            return IsContainedOnPaths(change.Path, paths);
        }

        /// <summary>
        /// An empty paths list matches nothing.
        /// </summary>
        static bool IsContainedOnPaths(string appliedPath, IList<string> paths)
        {
            foreach (string path in paths)
            {
                if (PathHelper.IsContainedOn(appliedPath, path))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Status options given by the caller are used as they are; only when none are given are
        /// they derived from TypesToApply. Symlink processing and SkipCheckIsCheckedoutChanged are
        /// added in both cases, and the scan covers the whole workspace rather than just the paths.
        /// </summary>
        List<ChangeInfo> GetWorkspaceChanges(
            WorkspaceStatusOptions statusOptions,
            ApplyLocalChangesOptions options)
        {
            WorkspaceStatusCmdImpl wkStatusCmdImpl = new WorkspaceStatusCmdImpl(mCmdNotifier);

            if (statusOptions == WorkspaceStatusOptions.None)
            {
                statusOptions = WorkspaceStatusOptions.FindChanged;

                if (ChangeTypesOperator.ContainsOther(
                    options.TypesToApply, ChangeTypes.Changed))
                {
                    statusOptions |=
                        WorkspaceStatusOptions.FindPrivates |
                        WorkspaceStatusOptions.FindLocallyDeleted |
                        WorkspaceStatusOptions.CalculateLocalMoves;
                }
            }

            if (options.bProcessSymlinks)
                statusOptions |= WorkspaceStatusOptions.ProcessSymlinks;

            statusOptions |= WorkspaceStatusOptions.SkipCheckIsCheckedoutChanged;

            WorkspaceStatusResult wkStatus = wkStatusCmdImpl.GetChanges(
                mWkInfo, statusOptions, options.MatchingOptions);

            return wkStatus.Changes;
        }

        /// <summary>
        /// Scans only the given paths, with infinite recursion and default move matching. It
        /// requests FindChanged plus the two skip flags, so the result holds no privates, deletions
        /// or moves.
        /// </summary>
        List<ChangeInfo> GetChangedChangesOneByOne(
            IList<string> paths, bool processSymlinks)
        {
            WorkspaceStatusCmdImpl wkStatusCmdImpl = new WorkspaceStatusCmdImpl(mCmdNotifier);

            WorkspaceStatusOptions statusOptions =
                WorkspaceStatusOptions.FindChanged |
                WorkspaceStatusOptions.SkipNotOnDisk |
                WorkspaceStatusOptions.SkipCheckIsCheckedoutChanged;

            if (processSymlinks)
                statusOptions |= WorkspaceStatusOptions.ProcessSymlinks;

            WorkspaceStatusResult wkStatus = wkStatusCmdImpl.GetChanges(
                mWkInfo, paths, statusOptions, new MovedMatchingOptions(),
                SearchChanges.RecursionDepth.Infinity);

            return wkStatus.Changes;
        }

        WorkspaceInfo mWkInfo;
    }
}
