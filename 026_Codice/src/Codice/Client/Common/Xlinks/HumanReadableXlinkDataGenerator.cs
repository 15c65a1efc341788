/*
 * Renders an xlink as readable text: its spec line and, for writable xlinks with expansion rules,
 * a localized header with one "parent -> target" line per rule. Rule branch GUIDs become names
 * through the injected IBranchResolver. The source branch is looked up in the parent repository
 * and the target branch in the xlink's resolved target repository. The localized header and
 * user-defined suffix are fetched on first use and cached in fields.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Common.Xlinks
{
    public class HumanReadableXlinkDataGenerator
    {
        public HumanReadableXlinkDataGenerator(IBranchResolver brResolver)
        {
            mBrResolver = brResolver;
        }

        public string GetXlinkData(RepositorySpec parentRepSpec, Xlink xlink)
        {
            if (xlink == null)
                return null;

            // Read-only xlinks and xlinks without rules produce only the spec line, with no
            // header.
            if (!xlink.Writable || xlink.ExpansionRules == null || xlink.ExpansionRules.Count == 0)
                return GetXlinkspec(xlink);

            string data = GetXlinkspec(xlink);

            data += Environment.NewLine + GetExpansionRulesHeader();

            // The target repository spec is resolved once and shared by all rules. Relative server
            // or repository parts are filled in from parentRepSpec.
            RepositorySpec targetRepSpec = XlinkResolver.Get().GetValidRepositorySpec(xlink, parentRepSpec);

            foreach (ExpansionRule rule in xlink.ExpansionRules)
                data += Environment.NewLine + GetRuleData(parentRepSpec, targetRepSpec, rule);

            return data;
        }

        string GetExpansionRulesHeader()
        {
            if (mExpansionRulesHeader == null)
                mExpansionRulesHeader = ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.ExpansionRulesHeader);

            return mExpansionRulesHeader;
        }

        string GetXlinkspec(Xlink xlink)
        {
            ClientXlink clientXlink = xlink as ClientXlink;
            // A ClientXlink renders its own client spec; any other xlink goes through
            // XlinkSpecGenerator.
            return (clientXlink == null) ?
                XlinkSpecGenerator.GetSpec(xlink) : clientXlink.GetClientSpec();
        }

        string GetRuleData(RepositorySpec parentRepSpec, RepositorySpec targetRepSpec, ExpansionRule rule)
        {
            string ruleParentBranch = GetBranchSpec(parentRepSpec, rule.Branch);
            string ruleTargetBranch = GetBranchSpec(targetRepSpec, rule.TargetBranch);
            string userDefinedSuffix = GetUserDefinedSuffix(rule);

            // Produces "br:NAME@SPEC -> br:NAME@SPEC", with the localized suffix appended when the
            // rule is user-defined.
            return string.Format(
                "{0} -> {1}{2}", ruleParentBranch, ruleTargetBranch, userDefinedSuffix);
        }

        string GetBranchSpec(RepositorySpec repSpec, Guid brGuid)
        {
            BranchInfo brInfo = null;

            try
            {
                brInfo = mBrResolver.GetBranchInfo(repSpec, brGuid);
            }
            catch (CmException ex)
            {
                // Only REP_NOT_FOUND is absorbed, and other CmExceptions propagate. When the
                // branch cannot be resolved, the line shows the GUID instead of the branch name.
                if (ex.KeyMessage != "REP_NOT_FOUND")
                    throw;
            }

            return string.Format(
                "br:{0}@{1}", brInfo == null ? brGuid.ToString() : brInfo.Name, repSpec);
        }

        string GetUserDefinedSuffix(ExpansionRule rule)
        {
            if (!rule.bIsUserDefined)
                return string.Empty;

            if (mUserDefinedSuffix == null)
                mUserDefinedSuffix = ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.UserDefinedExpansionRuleSuffix);

            return mUserDefinedSuffix;
        }

        string mUserDefinedSuffix;
        string mExpansionRulesHeader;
        IBranchResolver mBrResolver;
    }
}
