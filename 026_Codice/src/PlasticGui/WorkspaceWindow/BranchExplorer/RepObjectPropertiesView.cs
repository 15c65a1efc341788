/*
 * Turns a repository object (changeset, branch, label/marker or attribute) into the display
 * strings of a properties view: name, repository, creation date, owner, replication source, GUID
 * and comment. Each method is independent. The owner and replication source are looked up through
 * Plastic.API, and the date uses the client's configured output format.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class RepObjectPropertiesView
    {
        /// <summary>
        /// Checks the types in order and falls back to an empty string for any other kind of
        /// object.
        /// </summary>
        public static string GetName(
            RepObjectInfo selectedObject)
        {
            if (selectedObject is ChangesetInfo)
                return GetChangesetName((ChangesetInfo)selectedObject);

            if (selectedObject is BranchInfo)
                return ((BranchInfo)selectedObject).BranchName;

            if (selectedObject is MarkerInfo)
                return ((MarkerInfo)selectedObject).Name;

            if (selectedObject is AttributeInfo)
                return ((AttributeInfo)selectedObject).Name;

            return string.Empty;
        }

        public static string GetRepositoryName(
            RepositorySpec repSpec)
        {
            return repSpec.ToString();
        }

        public static string GetCreationDateString(
            RepObjectInfo selectedObject)
        {
            // The doubled braces escape to literal braces. A configured format of yyyy-MM-dd
            // builds "{0:yyyy-MM-dd}", which is then applied to the local timestamp.
            string format = string.Format("{{0:{0}}}",
                ClientConfig.Get().GetClientConfigData().FindOutputDateFormat);

            return string.Format(format, selectedObject.LocalTimeStamp);
        }

        public static string GetOwner(
            string server,
            RepObjectInfo selectedObject)
        {
            return Plastic.API.GetUserName(server, selectedObject.Owner);
        }

        /// <summary>
        /// The result depends on the sources found. No sources gives a localized "none" message.
        /// Sources that differ give an empty string. Otherwise the result is the first source as
        /// "repository@server".
        /// </summary>
        public static string GetReplicationSource(
            RepositorySpec repSpec,
            RepObjectInfo selectedObject)
        {
            IList<ReplicationSourceInfo> replicationSources =
                Plastic.API.GetReplicationSources(repSpec, selectedObject);

            if (replicationSources.Count == 0)
                return PlasticLocalization.GetString(PlasticLocalization.Name.NoReplicationSources);

            if (HasDifferentSources(replicationSources))
                return string.Empty;

            ReplicationSourceInfo replicationSourceInfo = GetSingleReplicationSourceInfo(replicationSources);

            // After the count check this is null only when the first entry itself is null. That
            // case is reported as having no sources.
            if (replicationSourceInfo == null)
                return PlasticLocalization.GetString(PlasticLocalization.Name.NoReplicationSources);

            return GetReplicationSourceString(replicationSourceInfo);
        }

        public static string GetGuid(RepObjectInfo selectedObject)
        {
            // An empty GUID is shown as blank rather than as a string of zeros.
            if (selectedObject.GUID == Guid.Empty)
                return string.Empty;

            return selectedObject.GUID.ToString();
        }

        public static string GetComment(RepObjectInfo selectedObject)
        {
            return selectedObject.Comment ?? string.Empty;
        }

        static ReplicationSourceInfo GetSingleReplicationSourceInfo(
            IList<ReplicationSourceInfo> replicationSources)
        {
            if (replicationSources.Count == 0)
                return null;

            return replicationSources[0];
        }

        static string GetChangesetName(ChangesetInfo changesetInfo)
        {
            // Changeset id -1 is shown as "-".
            if (changesetInfo.ChangesetId == -1)
                return "-";

            return changesetInfo.ChangesetId.ToString();
        }

        static string GetReplicationSourceString(ReplicationSourceInfo replicationSource)
        {
            return string.Format("{0}@{1}",
                replicationSource.RepositoryName,
                replicationSource.Server);
        }

        /// <summary>
        /// Compares only neighbouring entries. Because equality is transitive, all entries are
        /// equal exactly when every adjacent pair is. For example, [a, a, b] differs at i = 1.
        /// </summary>
        static bool HasDifferentSources(IList<ReplicationSourceInfo> replicationSources)
        {
            if (replicationSources.Count == 1)
                return false;

            for (int i = 0; i < replicationSources.Count - 1; i++)
            {
                if (!AreReplicationSourcesEqual(
                        replicationSources[i],
                        replicationSources[i + 1]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Two nulls count as equal and one null does not. Otherwise the "repository@server"
        /// strings are compared without case, so Repo@Srv equals repo@srv.
        /// </summary>
        static bool AreReplicationSourcesEqual(
            ReplicationSourceInfo x,
            ReplicationSourceInfo y)
        {
            if (x == null && y == null)
                return true;

            if (x == null || y == null)
                return false;

            return CaseInsensitiveComparer.Default.Compare(
                GetReplicationSourceString(x),
                GetReplicationSourceString(y)) == 0;
        }
    }
}
