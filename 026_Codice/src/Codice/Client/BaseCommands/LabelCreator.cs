/*
 * Creates labels through the server's marker handler: either one label on one changeset, or the
 * same label across the repositories that writable xlinks point to. In the xlink loop, a
 * dictionary holds, for each repository, the changesets already labeled during this call. That
 * list decides whether an xlink is skipped and what suffix its label gets. Labels created before
 * an exception remain; nothing is undone.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    public static class LabelCreator
    {
        public static IList MkLabelInAllXlinkedRepositories(
            string labelName, string comment, IList<ClientXlink> xlinks)
        {
            List<MarkerInfo> result = new List<MarkerInfo>();

            if (xlinks == null)
                return result;

            Dictionary<RepositoryInfo, IList<long>> xlinkMarkersByRep =
                new Dictionary<RepositoryInfo, IList<long>>();

            foreach (ClientXlink xlink in xlinks)
            {
                // Read-only xlinks are skipped, but a writable one that is unresolved stops the
                // whole run.
                if (!xlink.Writable)
                    continue;

                if (xlink.IsUnresolved)
                    throw new CmClientException("XLINK_CSET_NOT_FOUND", xlink.Name);

                RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().
                    GetRepInfo(xlink.RepSpec);


                IList<long> csetsLabeledForRep = GetLabeledCsetsForRep(
                    repInfo, xlinkMarkersByRep);

                // Several xlinks to the same changeset of one repository produce a single label.
                if (!IsXlinkLabelNeeded(xlink, csetsLabeledForRep))
                    continue;

                // For example, label v1 with xlinks to changesets 10, 20 and 10 of one repository
                // gives v1 on 10 and v1(1) on 20, and the second 10 is skipped.
                string xlinkLabelName = GetXlinkLabelName(labelName, csetsLabeledForRep);

                result.Add(MkLabel(repInfo,
                    xlinkLabelName, xlink.ChangesetId, comment));

                csetsLabeledForRep.Add(xlink.ChangesetId);
            }

            return result;
        }

        public static MarkerInfo MkLabel(RepositoryInfo repInfo,
            string labelName, long changeset, string comment)
        {
            // The name is checked against a size limit of 100 and for valid label characters
            // before anything reaches the server.
            ArgumentsCheck.CheckFieldSize(labelName, LocalizedField.GetMkNameField(), 100);
            ArgumentsCheck.CheckLabelName(labelName, LocalizedField.GetMkNameField());

            MarkerInfo marker = new MarkerInfo();
            marker.RepId = repInfo.Id;
            marker.Name = labelName;
            marker.Comment = comment;
            marker.Changeset = changeset;

            // A negative changeset is rejected; 0 is accepted.
            if (changeset < 0)
            {
                throw new CmException("INVALID_CSET_TO_LABEL", changeset);
            }

            IMarkerHandler markerHandler = CmConnection.Get().GetMarkerHandler(repInfo.Server);
            return markerHandler.CreateMarker(repInfo.Id, marker);
        }

        static IList<long> GetLabeledCsetsForRep(RepositoryInfo repInfo,
            Dictionary<RepositoryInfo, IList<long>> labeledCsetsByRep)
        {
            IList<long> result;

            if (!labeledCsetsByRep.TryGetValue(repInfo, out result))
            {
                result = new List<long>();
                labeledCsetsByRep.Add(repInfo, result);
            }

            return result;
        }

        static bool IsXlinkLabelNeeded(ClientXlink xlink, IList<long> repLabeledCsets)
        {
            foreach (long csetId in repLabeledCsets)
            {
                if (csetId == xlink.ChangesetId)
                    return false;
            }

            return true;
        }

        static string GetXlinkLabelName(string labelName, IList<long> repLabeledCsets)
        {
            // The first label in a repository keeps the plain name; later ones are numbered by how
            // many changesets that repository already has labeled.
            if (repLabeledCsets.Count == 0)
                return labelName;

            return string.Format("{0}({1})", labelName, repLabeledCsets.Count);
        }
    }
}
