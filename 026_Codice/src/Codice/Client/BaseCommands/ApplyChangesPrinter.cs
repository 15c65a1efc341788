/*
 * Turns the outcome of applying or checking local changes into notifier messages. When an
 * operation is blocked, PrintDependencies emits a header naming the operation, then each blocking
 * change followed by its own dependencies indented two spaces. Each of those messages carries a
 * tag, the short type string and the paths, and moves also carry the old path and a similarity.
 * PrintChanges instead emits one message per applied change, choosing a single kind per change.
 * Both entry points do nothing when the notifier is null or the list is null or empty, and
 * dependency text uses workspace-relative paths when workspace info was given.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.WkStatus.Printers;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    class ApplyChangesPrinter
    {
        /// <summary>
        /// Either argument may be null: a null notifier turns both public print methods into
        /// no-ops, and a null workspace leaves paths in dependency text as they are.
        /// </summary>
        public ApplyChangesPrinter(WorkspaceInfo wkInfo, ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mNotifier = notifier;
        }

        /// <summary>
        /// The header is printed before the list. An operation outside the four handled ones throws
        /// NotImplementedException while the header is built, so nothing at all is printed in that
        /// case.
        /// </summary>
        internal void PrintDependencies(
            IList<ChangeDependencies<ChangeInfo>> dependencies,
            DependenciesOperation type)
        {
            if (mNotifier == null || dependencies == null || dependencies.Count == 0)
                return;

            PrintDependenciesDescription(type);

            PrintDependencies(dependencies);
        }

        /// <summary>
        /// Unlike dependency output, applied changes are printed with the full paths stored in each
        /// change, not with workspace-relative ones.
        /// </summary>
        internal void PrintChanges(IList<ChangeInfo> changes)
        {
            if (mNotifier == null || changes == null || changes.Count == 0)
                return;

            foreach (ChangeInfo change in changes)
                PrintChange(change);
        }

        /// <summary>
        /// The same formatted text goes out twice, as the message and as the last raw field, after
        /// the DEPS_DESC tag and the operation's short name.
        /// </summary>
        void PrintDependenciesDescription(DependenciesOperation type)
        {
            string pendingChanges = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DependenciesDescription),
                GetOperationString(type));

            mNotifier.NotifyRawMessage(
                pendingChanges,
                DEPENDENCIES_DESCRIPTION,
                GetOperationShortName(type),
                pendingChanges);
        }

        /// <summary>
        /// Gives the short tag sent with the description header; any operation other than the four
        /// listed throws NotImplementedException.
        /// </summary>
        object GetOperationShortName(DependenciesOperation type)
        {
            switch (type)
            {
                case DependenciesOperation.ApplyLocalChanges:
                    return APPLY_LOCAL_CHANGES_OPERATION_SHORT_NAME;
                case DependenciesOperation.Checkin:
                    return CHECKIN_OPERATION_SHORT_NAME;
                case DependenciesOperation.Shelve:
                    return SHELVE_OPERATION_SHORT_NAME;
                case DependenciesOperation.UndoCheckout:
                    return UNDO_CHANGES_OPERATION_SHORT_NAME;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gives the localized operation name that goes into the description format; it has the
        /// same four cases and the same failure as GetOperationShortName.
        /// </summary>
        string GetOperationString(DependenciesOperation type)
        {
            switch (type)
            {
                case DependenciesOperation.ApplyLocalChanges:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DependenciesApplyLocalChanges);
                case DependenciesOperation.Checkin:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DependenciesCheckin);
                case DependenciesOperation.Shelve:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DependenciesShelve);
                case DependenciesOperation.UndoCheckout:
                    return BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DependenciesUndoChanges);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Output follows input order, with each change placed right before its own dependencies,
        /// so a dependency listed under two changes is printed twice.
        /// </summary>
        void PrintDependencies(IList<ChangeDependencies<ChangeInfo>> dependencies)
        {
            foreach (ChangeDependencies<ChangeInfo> dependency in dependencies)
            {
                PrintChangeWithDependencies(dependency.Change);

                foreach (ChangeInfo change in dependency.Dependencies)
                    PrintChangeDependency(change);
            }
        }

        void PrintChangeWithDependencies(ChangeInfo change)
        {
            string message = string.Format(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ChangeDependencies),
                GetChangeStr(change));

            NotifyMessage(change, CHANGE_WITH_DEPENDENCIES, message);
        }

        /// <summary>
        /// DEPENDENCY_FORMAT indents a dependency by two spaces so it reads as a child of the
        /// change printed above it.
        /// </summary>
        void PrintChangeDependency(ChangeInfo change)
        {
            string message = string.Format(DEPENDENCY_FORMAT, GetChangeStr(change));

            NotifyMessage(change, DEPENDENCY, message);
        }

        /// <summary>
        /// Moves get two extra raw fields, the similarity and the old path. For example, a
        /// SimilarityPerUnit of 0.875 formats as 87.5% with the 0.##% pattern. Every other change
        /// sends only its current path.
        /// </summary>
        void NotifyMessage(ChangeInfo change, string prefix, string message)
        {
            if (IsMoved(change.ChangeTypes))
            {
                mNotifier.NotifyRawMessage(
                    message,
                    prefix,
                    WorkspaceStatusConstants.GetShortTypesStr(change.ChangeTypes),
                    change.SimilarityPerUnit.ToString("0.##%"),
                    change.OldPath,
                    change.Path,
                    change.IsDirectory);
            }
            else
            {
                mNotifier.NotifyRawMessage(
                    message,
                    prefix,
                    WorkspaceStatusConstants.GetShortTypesStr(change.ChangeTypes),
                    change.Path,
                    change.IsDirectory);
            }
        }

        /// <summary>
        /// Builds text of the form '&lt;types&gt; &lt;path&gt;', or '&lt;types&gt; &lt;old path&gt;
        /// -&gt; &lt;new path&gt;' for a move, from the types filtered by GetRelevantTypes. Because
        /// of that filter, a change that was moved and then deleted shows as a deletion with a
        /// single path.
        /// </summary>
        string GetChangeStr(ChangeInfo change)
        {
            ChangeTypes relevantTypes = GetRelevantTypes(change.ChangeTypes);

            if (IsMoved(relevantTypes))
            {
                return string.Format("{0} {1} -> {2}",
                    WorkspaceStatusConstants.GetShortTypesStr(relevantTypes),
                    GetPath(change.OldPath),
                    GetPath(change.Path));
            }

            return string.Format("{0} {1}",
                WorkspaceStatusConstants.GetShortTypesStr(relevantTypes),
                GetPath(change.Path));
        }

        /// <summary>
        /// Deletion wins: a change flagged both moved and deleted does not count as a move, so it
        /// is printed with one path and no similarity.
        /// </summary>
        bool IsMoved(ChangeTypes types)
        {
            if (ChangeTypesOperator.ContainsAny(
                types, ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
                return false;

            return ChangeTypesOperator.ContainsAny(
                types, ChangeTypes.LocallyMoved | ChangeTypes.Moved);
        }

        string GetPath(string path)
        {
            return mWkInfo == null ?
                path :
                WorkspacePath.GetWorkspaceRelativePath(mWkInfo.ClientPath, path);
        }

        /// <summary>
        /// Narrows the flags shown in dependency text. Any deletion reduces them to just the
        /// deletion flags; otherwise Copied is dropped when Replaced is present, and CheckedOut is
        /// dropped when Added is set. For example, Added|CheckedOut becomes Added, and
        /// Moved|Deleted becomes Deleted.
        /// </summary>
        ChangeTypes GetRelevantTypes(ChangeTypes types)
        {
            if (ChangeTypesOperator.ContainsAny(
                types, ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
                return ChangeTypesOperator.GetCommon(
                    types, ChangeTypes.Deleted | ChangeTypes.LocallyDeleted);

            ChangeTypes relevantTypes = types;

            if (ChangeTypesOperator.ContainsAny(relevantTypes, ChangeTypes.Replaced))
                relevantTypes = ChangeTypesOperator.RemoveTypes(relevantTypes, ChangeTypes.Copied);

            if (ChangeTypesOperator.AreAllSet(relevantTypes, ChangeTypes.Added))
                relevantTypes = ChangeTypesOperator.RemoveTypes(relevantTypes, ChangeTypes.CheckedOut);

            return relevantTypes;
        }

        /// <summary>
        /// Chooses one message per change by priority: local deletion, then private, then local
        /// move, then content change. A change with none of these flags prints nothing, and a
        /// change that is both locally deleted and private is reported only as deleted.
        /// </summary>
        void PrintChange(ChangeInfo change)
        {
            if (ChangeTypesOperator.ContainsAny(
                change.ChangeTypes, ChangeTypes.LocallyDeleted))
            {
                mNotifier.NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.NodeChangeDeleted),
                        change.Path),
                    DELETE_CHANGE,
                    change.Path);
                return;
            }

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Private))
            {
                mNotifier.NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.NodeChangeAdded),
                        change.Path),
                    ADD_CHANGE,
                    change.Path);
                return;
            }

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.LocallyMoved))
            {
                // Only a similarity of exactly 1 counts as a pure move. Any other value is
                // reported with the moved-and-modified text and the MV+CO tag.
                if (change.SimilarityPerUnit != 1)
                {
                    mNotifier.NotifyRawMessage(
                        string.Format(
                            BaseCommandsLocalization.GetString(
                                BaseCommandsLocalization.Name.NodeChangeModifiedAndMoved),
                            change.OldPath, change.Path),
                        MOVE_PLUS_CHANGE,
                        change.OldPath,
                        change.Path);
                    return;
                }

                mNotifier.NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.NodeChangeMoved),
                    change.OldPath, change.Path),
                    MOVE_CHANGE,
                    change.OldPath,
                    change.Path);
                return;
            }

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes, ChangeTypes.Changed))
            {
                mNotifier.NotifyRawMessage(
                    string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.NodeChangeModified),
                    change.Path),
                    CHANGE_CHANGE,
                    change.Path);
                return;
            }
        }

        /// <summary>
        /// Optional; when it is null, GetPath returns each path unchanged.
        /// </summary>
        readonly WorkspaceInfo mWkInfo;
        /// <summary>
        /// When this is null, both public methods return before printing anything.
        /// </summary>
        readonly ICmdNotifier mNotifier;

        /// <summary>
        /// These are the tags sent as the second argument of each raw message, one for each kind of
        /// line, plus the short operation names sent with the description header.
        /// </summary>
        const string DEPENDENCIES_DESCRIPTION = "DEPS_DESC";
        const string CHECKIN_OPERATION_SHORT_NAME = "CI";
        const string SHELVE_OPERATION_SHORT_NAME = "SHELVE";
        const string UNDO_CHANGES_OPERATION_SHORT_NAME = "UNCO";
        const string APPLY_LOCAL_CHANGES_OPERATION_SHORT_NAME = "APP_LOCAL";
        const string CHANGE_WITH_DEPENDENCIES = "CHG_DEPS";
        const string DEPENDENCY = "DEP";
        const string DEPENDENCY_FORMAT = "  {0}";
        const string DELETE_CHANGE = "DE";
        const string ADD_CHANGE = "AD";
        const string MOVE_PLUS_CHANGE = "MV+CO";
        const string MOVE_CHANGE = "MV";
        const string CHANGE_CHANGE = "CO";
    }
}
