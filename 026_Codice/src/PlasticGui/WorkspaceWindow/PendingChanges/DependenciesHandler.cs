/*
 * Stores the dependency list found for a set of pending changes, so that later operations can use
 * it. SearchDependencies computes and replaces the stored list. IncludeDependencies asks the view
 * to confirm whenever the list is not empty. AddDependenciesToSelectedItems merges the stored
 * changes and their dependencies into a selection. Every read and write of the stored reference
 * goes through mLock.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    internal class DependenciesHandler
    {
        internal DependenciesHandler(
            WorkspaceInfo wkInfo,
            IPendingChangesView view,
            IChangesDependenciesChecker checker)
        {
            mWkInfo = wkInfo;
            mView = view;
            mChecker = checker;
        }

        internal void SearchDependencies(
            List<ChangeInfo> changes,
            List<ChangeInfo> dependenciesCandidates)
        {
            // With no candidates the stored list becomes null. After that, IncludeDependencies
            // returns true and AddDependenciesToSelectedItems adds nothing.
            if (dependenciesCandidates.Count == 0) {
                SetChangesDependencies(null);
                return;
            }

            ChangesDependenciesFinder<ChangeInfo> finder =
                new ChangesDependenciesFinder<ChangeInfo>(
                    mChecker, new ChangeInfoConverter());

            SetChangesDependencies(
                finder.GetDependencies(changes, dependenciesCandidates));
        }

        internal bool IncludeDependencies(string operation)
        {
            IList<ChangeDependencies<ChangeInfo>> changesDependencies
                = GetChangesDependencies();

            // A null or empty list means there is nothing to confirm, so the operation goes ahead
            // without asking the view.
            if (changesDependencies == null || changesDependencies.Count == 0)
                return true;

            return mView.IncludeDependencies(changesDependencies, operation);
        }

        /// <summary>
        /// Adds each stored change and each of its dependencies, skipping items already present
        /// according to List.Contains. For example, a selection [A] with stored A→{B, C} becomes
        /// [A, B, C]. Each Contains scans the whole list, so the cost grows with selection size
        /// times dependency count.
        /// </summary>
        internal void AddDependenciesToSelectedItems(List<ChangeInfo> selectedItems)
        {
            IList<ChangeDependencies<ChangeInfo>> changesDependencies =
                GetChangesDependencies();

            if (changesDependencies == null)
                return;

            foreach (ChangeDependencies<ChangeInfo> changeDependencies
                     in changesDependencies)
            {
                if (!selectedItems.Contains(changeDependencies.Change))
                    selectedItems.Add(changeDependencies.Change);

                foreach (ChangeInfo dependency in changeDependencies.Dependencies)
                {
                    if (!selectedItems.Contains(dependency))
                        selectedItems.Add(dependency);
                }
            }
        }

        /// <summary>
        /// The lock guards only the swap of the reference. The returned list object is the same one
        /// that SetChangesDependencies stored.
        /// </summary>
        IList<ChangeDependencies<ChangeInfo>> GetChangesDependencies()
        {
            lock (mLock) {
                return mChangesDependencies;
            }
        }

        void SetChangesDependencies(IList<ChangeDependencies<ChangeInfo>> changesDependencies)
        {
            lock (mLock) {
                mChangesDependencies = changesDependencies;
            }
        }

        IList<ChangeDependencies<ChangeInfo>> mChangesDependencies;

        readonly object mLock = new object();

        readonly IPendingChangesView mView;
        readonly IChangesDependenciesChecker mChecker;
        readonly WorkspaceInfo mWkInfo;
    }
}
