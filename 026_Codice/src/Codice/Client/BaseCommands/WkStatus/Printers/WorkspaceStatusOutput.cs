/*
 * Holds everything a workspace status printer needs. That includes the workspace's repository and
 * changeset entries, the head changeset, the selector configuration, the pending changes, optional
 * changelists, a merges searcher and pending merge links per mount point. Each setter fills one
 * public field and none reads another, so callers may fill them in any order and leave any unset
 * as null. WorkspaceStatusConstants turns a ChangeTypes flag set into short codes such as "CH+MV"
 * for machine-readable output.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;
using System;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    public class WorkspaceStatusOutput
    {
        public IList<WorkspaceStatus> WorkspaceStatusList;
        public WorkspaceConfiguration WorkspaceConfiguration;
        public WorkspaceStatusResult StatusResult;
        public IList<ChangeList> ChangeLists;
        public ChangesMergesSearcher ChangesMergeSearcher;
        public bool PrintStatusAndChanges;
        public bool PrintHeadOnly;
        public WorkspaceStatus HeadWorkspaceStatus;
        public IDictionary<MountPoint, IList<PendingMergeLink>> PendingMergeLinks;

        /// <summary>
        /// Expects a flat list of alternating pairs: a RepositorySpec at each even index and a
        /// boxed long at the next odd index. For [specA, 12L, specB, 30L] it builds two entries,
        /// (specA, 12) and (specB, 30). The count must be even, since each step also reads index i
        /// + 1. An empty list returns early and leaves WorkspaceStatusList as it was, possibly
        /// null.
        /// </summary>
        internal void SetWorkspaceStatus(IList status)
        {
            if (status.Count == 0)
                return;

            // Each non-empty call replaces any earlier list rather than appending to it.
            WorkspaceStatusList = new List<WorkspaceStatus>();
            for (int i = 0; i < status.Count; i = i + 2)
            {
                WorkspaceStatus ws = new WorkspaceStatus();
                // "as" leaves RepSpec null instead of throwing when the item is not a
                // RepositorySpec.
                ws.RepSpec = status[i] as RepositorySpec;
                // Unboxing requires the item to be exactly a boxed long; a boxed int or a null
                // fails here.
                ws.Changeset = (long)status[i + 1];

                WorkspaceStatusList.Add(ws);
            }
        }

        /// <summary>
        /// Builds a fresh spec with only name and server set. Each call replaces the previous head
        /// status.
        /// </summary>
        public void SetHeadWorkspaceStatus(string server, string repository, long changeset)
        {
            HeadWorkspaceStatus = new WorkspaceStatus();
            HeadWorkspaceStatus.RepSpec = new RepositorySpec();
            HeadWorkspaceStatus.RepSpec.Name = repository;
            HeadWorkspaceStatus.RepSpec.Server = server;
            HeadWorkspaceStatus.Changeset = changeset;
        }

        public void SetWorkspaceConfiguration(string workingType, string specPrefix, string workingObject, string repository)
        {
            WorkspaceConfiguration = new WorkspaceConfiguration();
            WorkspaceConfiguration.WorkingType = workingType;
            WorkspaceConfiguration.SpecPrefix = specPrefix;
            WorkspaceConfiguration.WorkingObject = workingObject;
            WorkspaceConfiguration.Repository = repository;
        }

        internal void SetStatusResult(WorkspaceStatusResult result)
        {
            StatusResult = result;
        }

        internal void SetChangeLists(IList<ChangeList> changeLists)
        {
            ChangeLists = changeLists;
        }

        internal void SetChangesMergesSearcher(ChangesMergesSearcher changesMergesSearcher)
        {
            ChangesMergeSearcher = changesMergesSearcher;
        }

        internal void SetPendingMergeLinks(IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks)
        {
            PendingMergeLinks = pendingMergeLinks;
        }

        /// <summary>
        /// True only when a result exists and its change list is non-null and non-empty, so callers
        /// need no null checks of their own.
        /// </summary>
        internal bool HasStatusResultChanges()
        {
            return StatusResult != null && StatusResult.Changes != null
                && StatusResult.Changes.Count > 0;
        }
    }

    /// <summary>
    /// Marked for runtime serialization, which also requires the RepositorySpec held in RepSpec to
    /// be serializable.
    /// </summary>
    [Serializable]
    public class WorkspaceStatus
    {
        public RepositorySpec RepSpec;
        public long Changeset;
    }

    public class WorkspaceConfiguration
    {
        public string WorkingType;
        public string SpecPrefix;
        public string WorkingObject;
        public string Repository;
    }

    public class WorkspaceStatusConstants
    {
        internal const string STATUS_PREFIX = "STATUS";
        internal const string NO_MERGES = "NO_MERGES";
        internal const string MEGES_SEPARATOR = "+";

        /// <summary>
        /// Two-letter codes, one per change type. UNKNOWN_SHORT_NAME stands for a set that matches
        /// none of them.
        /// </summary>
        internal const string ADDED_SHORT_NAME = "AD";
        internal const string CHANGED_SHORT_NAME = "CH";
        internal const string CO_SHORT_NAME = "CO";
        internal const string COPIED_SHORT_NAME = "CP";
        internal const string DELETED_SHORT_NAME = "DE";
        internal const string LOCALDELETED_SHORT_NAME = "LD";
        internal const string LOCALMOVED_SHORT_NAME = "LM";
        internal const string MOVED_SHORT_NAME = "MV";
        internal const string PRIVATE_SHORT_NAME = "PR";
        internal const string REPLACED_SHORT_NAME = "RP";
        internal const string IGNORED_SHORT_NAME = "IG";
        internal const string UNKNOWN_SHORT_NAME = "--";
        internal const string DIR_WITH_CHANGES_SHORT_NAME = "DC";
        internal const string CLOAKED_SHORT_NAME = "CL";
        internal const string HIDDEN_CHANGED_SHORT_NAME = "HC";

        internal const string MOVED_PLUS_CHANGED = "MV+CO";

        internal const char TYPES_SEPARATOR = '+';

        /// <summary>
        /// Splits on '+', so "CH+MV" gives ["CH", "MV"] and an unmatched set gives the single
        /// element "--".
        /// </summary>
        public static string[] GetShortTypesArray(ChangeTypes types)
        {
            return GetShortTypesStr(types).Split(TYPES_SEPARATOR);
        }

        /// <summary>
        /// Tests the flags in a fixed order and appends each matching code plus '+'. The order is
        /// private, added, deleted, locally deleted, checked out, changed, copied, replaced,
        /// locally moved, moved, ignored, dir with changes, cloaked, hidden changed. For a set
        /// holding Changed and Moved, the text builds as "CH+" then "CH+MV+" and ends as "CH+MV".
        /// This order fixes the code order that machine-readable output shows.
        /// </summary>
        internal static string GetShortTypesStr(ChangeTypes types)
        {
            string typesList = string.Empty;

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Private))
            {
                typesList += PRIVATE_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Added))
            {
                typesList += ADDED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Deleted))
            {
                typesList += DELETED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.LocallyDeleted))
            {
                typesList += LOCALDELETED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.CheckedOut))
            {
                typesList += CO_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Changed))
            {
                typesList += CHANGED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Copied))
            {
                typesList += COPIED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Replaced))
            {
                typesList += REPLACED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.LocallyMoved))
            {
                typesList += LOCALMOVED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Moved))
            {
                typesList += MOVED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Ignored))
            {
                typesList += IGNORED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.DirWithChanges))
            {
                typesList += DIR_WITH_CHANGES_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.Cloaked))
            {
                typesList += CLOAKED_SHORT_NAME + TYPES_SEPARATOR;
            }

            if (ChangeTypesOperator.AreAllSet(types, ChangeTypes.HiddenChanged))
            {
                typesList += HIDDEN_CHANGED_SHORT_NAME + TYPES_SEPARATOR;
            }

            // No test matched, so the placeholder "--" is returned instead of an empty string.
            if (typesList == string.Empty)
                return UNKNOWN_SHORT_NAME;

            // Removes the trailing separator left by the last append.
            return typesList.TrimEnd(TYPES_SEPARATOR);
        }
    }
}
