/*
 * Each operation reads the xlink through GetXlink and writes it back through the operations
 * handler. Create and edit both go through Fill, which resolves the changeset spec in the parent
 * repository before anything is written, and both return a fresh read of the stored xlink. Adding
 * rules replaces every existing rule on the same parent branch. Removing drops every rule whose
 * parent branch matches a given rule, whatever its target.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Creates, edits and shows the xlink at a workspace path, and adds or removes its expansion
    /// rules, through the workspace operations.
    /// </summary>
    internal class XLinkCmdImpl
    {
        /// <summary>
        /// Input for Fill. A null expansionRules keeps the rules the xlink already has.
        /// </summary>
        internal class XlinkParams
        {
            internal string path;
            internal ChangesetSpec csetSpec;
            internal RepositoryInfo parentRepInfo;
            internal string rootPath;
            internal bool bWritable;
            internal bool bRelativeServer;
            internal bool bRelativeRepository;
            internal IList<ExpansionRule> expansionRules;
        }

        internal XLinkCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        internal ClientXlink GetXlink(string path)
        {
            ClientXlink xlink = CmConnection.Get().GetWorkspaceTreeHandler().GetXlinkForPath(path);
            // A null xlink goes to CmAssert.CheckCmNull with the CANNOT_EDIT_XLINK key and the
            // path.
            CmAssert.CheckCmNull(xlink, "CANNOT_EDIT_XLINK", path);
            return xlink;
        }

        internal ClientXlink CreateXlink(XlinkParams xlinkParams)
        {
            ClientXlink xlink = new ClientXlink();
            // The last path segment becomes the name: "c:\wk\lib" gives "lib".
            xlink.Name = Path.GetFileName(xlinkParams.path);
            xlink.GUID = Guid.NewGuid();
            // Fill runs before CreateXlink, so a changeset that does not resolve throws before
            // anything is created.
            Fill(xlink, xlinkParams);

            CmConnection.Get().GetOperationsHandler().CreateXlink(xlinkParams.path, xlink, -1);
            // The folder is created on disk after the xlink is stored; CreateDirectory does
            // nothing if it already exists.
            Directory.CreateDirectory(xlinkParams.path);

            return GetXlink(xlinkParams.path);
        }

        internal ClientXlink EditXlink(XlinkParams xlinkParams)
        {
            // Starting from the stored xlink keeps its Name and GUID; Fill overwrites the rest.
            ClientXlink xlink = GetXlink(xlinkParams.path);
            Fill(xlink, xlinkParams);

            CmConnection.Get().GetOperationsHandler().EditXlink(xlinkParams.path, xlink);

            return GetXlink(xlinkParams.path);
        }

        internal ClientXlink AddXlinkExpansionRules(
            string path, IList<string> rules, RepositoryInfo parentRepInfo)
        {
            ClientXlink xlink = GetXlink(path);

            // A copy, so the loaded xlink's own list is not changed; GetRules turns null into an
            // empty list.
            List<ExpansionRule> result = new List<ExpansionRule>(GetRules(xlink));

            // The new rule goes to the end. Example: with [A→X, B→Y], adding "A-Z" leaves [B→Y,
            // A→Z].
            foreach (ExpansionRule rule in ParseRules(rules, parentRepInfo, xlink))
            {
                RemoveRuleForBranch(result, rule.Branch);
                result.Add(rule);
            }

            // Returns the handler's result directly, without another GetXlink.
            return CmConnection.Get().GetOperationsHandler().UpdateXlinkExpansionRules(
                path, result);
        }

        internal ClientXlink RemoveXlinkExpansionRules(
            string path, IList<string> rules, RepositoryInfo parentRepInfo)
        {
            ClientXlink xlink = GetXlink(path);

            List<ExpansionRule> result = new List<ExpansionRule>(GetRules(xlink));

            // Only the parent branch is compared, yet the target side is still parsed and
            // resolved, so an unknown target branch still throws.
            foreach (ExpansionRule rule in ParseRules(rules, parentRepInfo, xlink))
                RemoveRuleForBranch(result, rule.Branch);

            return CmConnection.Get().GetOperationsHandler().UpdateXlinkExpansionRules(
                path, result);
        }

        static void Fill(ClientXlink xlink, XlinkParams xlinkParams)
        {
            // The "as" cast means a spec resolving to something other than a changeset also ends
            // in CHANGESET_NOT_FOUND.
            ChangesetInfo csInfo = new SpecResolver(xlinkParams.parentRepInfo)
                .GetObjectInfoFromSpec(xlinkParams.csetSpec) as ChangesetInfo;

            if (csInfo == null)
                throw new CmException("CHANGESET_NOT_FOUND", xlinkParams.csetSpec.ToString());

            xlink.ChangesetGuid = csInfo.GUID;
            xlink.ChangesetId = csInfo.ChangesetId;
            // The xlinked repository comes from the changeset spec, not from parentRepInfo.
            xlink.RepSpec = xlinkParams.csetSpec.repSpec;
            xlink.Root = xlinkParams.rootPath;
            xlink.Writable = xlinkParams.bWritable;
            xlink.RelativeServer = xlinkParams.bRelativeServer;
            xlink.RelativeRepository = xlinkParams.bRelativeRepository;

            if (xlinkParams.expansionRules != null)
                xlink.ExpansionRules = xlinkParams.expansionRules;
        }

        static IList<ExpansionRule> ParseRules(
            IList<string> rules, RepositoryInfo parentRepInfo, ClientXlink xlink)
        {
            // Left sides resolve in the parent repository and right sides in the xlink's own
            // repository; true marks the rules as user-defined.
            return new XlinkRulesParser().GetExpansionRules(
                rules, parentRepInfo.GetRepSpec(), xlink.RepSpec, true);
        }

        static IList<ExpansionRule> GetRules(ClientXlink xlink)
        {
            return xlink.ExpansionRules ?? new List<ExpansionRule>();
        }

        static void RemoveRuleForBranch(List<ExpansionRule> rules, System.Guid branch)
        {
            // RemoveAll drops every match, not only the first.
            rules.RemoveAll(delegate(ExpansionRule rule) { return rule.Branch == branch; });
        }

        readonly ICmdNotifier mNotifier;
    }
}
