/*
 * Finds, holds and merges the dependencies of a set of changes for the check-in view operations.
 * SearchDependencies must run first; it stores its result, or null when there are no candidates,
 * in a lock-guarded field. IncludeDependencies and AddDependenciesToSelectedItems then read that
 * stored result, which lets a search run on a worker thread and the prompt run on another. The
 * stored value is replaced by each search and is not cleared afterwards.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands;

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public class DependenciesHandler
    {
        public interface IDependenciesDialog
        {
            bool IncludeDependencies(
                WorkspaceInfo wkInfo,
                IList<ChangeDependencies<ChangeInfo>> dependencies);
        }

        public DependenciesHandler(
            WorkspaceInfo wkInfo,
            IDependenciesDialog dependeciesDialog,
            IChangesDependenciesChecker checker)
        {
            mWkInfo = wkInfo;
            mDependenciesDialog = dependeciesDialog;
            mChecker = checker;
        }

        public void SearchDependencies(
            List<ChangeInfo> changes,
            List<ChangeInfo> dependenciesCandidates)
        {
            // With no candidates the finder is skipped and null is stored, which makes
            // IncludeDependencies return true and the add step do nothing.
            if (dependenciesCandidates.Count == 0)
            {
                SetChangesDependencies(null);
                return;
            }

            var finder = new ChangesDependenciesFinder<ChangeInfo>(
                mChecker, new ChangeInfoConverter());

            SetChangesDependencies(finder.GetDependencies(
                changes, dependenciesCandidates));
        }

        /// <summary>
        /// Returns true without showing the dialog when nothing was found; otherwise the dialog's
        /// answer decides.
        /// </summary>
        public bool IncludeDependencies()
        {
            IList<ChangeDependencies<ChangeInfo>> dependencies =
                GetChangesDependencies();

            if (dependencies == null || dependencies.Count == 0)
                return true;

            return mDependenciesDialog.IncludeDependencies(mWkInfo, dependencies);
        }

        /// <summary>
        /// Appends each dependent change and each of its dependencies to the caller's list,
        /// skipping entries List.Contains already finds, so repeated dependencies are added once.
        /// </summary>
        public void AddDependenciesToSelectedItems(List<ChangeInfo> selectedItems)
        {
            IList<ChangeDependencies<ChangeInfo>> dependencies = GetChangesDependencies();

            if (dependencies == null)
                return;

            foreach (ChangeDependencies<ChangeInfo> changeDependencies in dependencies)
            {
                if (!selectedItems.Contains(changeDependencies.Change))
                    selectedItems.Add(changeDependencies.Change);

                foreach (ChangeInfo changeDependent in changeDependencies.Dependencies)
                {
                    if (!selectedItems.Contains(changeDependent))
                        selectedItems.Add(changeDependent);
                }
            }
        }

        IList<ChangeDependencies<ChangeInfo>> GetChangesDependencies()
        {
            // The lock only guards swapping the reference; callers then use the returned list
            // outside it.
            lock (mLock)
            {
                return mChangesDependencies;
            }
        }

        void SetChangesDependencies(
            IList<ChangeDependencies<ChangeInfo>> changesDependencies)
        {
            lock (mLock)
            {
                mChangesDependencies = changesDependencies;
            }
        }

        object mLock = new object();
        IList<ChangeDependencies<ChangeInfo>> mChangesDependencies;
        IChangesDependenciesChecker mChecker;
        IDependenciesDialog mDependenciesDialog;
        WorkspaceInfo mWkInfo;
    }
}
