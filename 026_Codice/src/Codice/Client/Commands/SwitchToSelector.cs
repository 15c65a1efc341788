/*
 * Builds rule text for switching a workspace to a branch, label, changeset or shelve. Each entry
 * checks its inputs in its constructor and throws CmException for a null repository or a null or
 * empty name. GetSwitchRule then writes a keyword followed by the quoted values.
 */
using Codice.CM.Common;
using Codice.Client.Commands.Matcher;
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands
{
    public abstract class SwitchToSelectorEntry
    {
        /// <summary>
        /// This check runs before any subclass check, since the base constructor executes first.
        /// </summary>
        public SwitchToSelectorEntry(RepositoryInfo repInfo)
        {
            if (repInfo == null)
                throw new CmException("SWITCH_SELECTOR_ERROR_INVALID_RULE");

            this.repInfo = repInfo;
        }

        public abstract string GetSwitchRule();

        /// <summary>
        /// Wraps the value in double quotes; null and empty values come back unchanged, and quotes
        /// inside the value are left as they are.
        /// </summary>
        protected string Quote(string s)
        {
            if (s == string.Empty || s == null)
                return s;

            return string.Format("\"{0}\"", s);
        }

        public RepositoryInfo repInfo;
    }

    public class SwitchToBranchSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToBranchSelectorEntry(
            RepositoryInfo repInfo,
            string branchName)
            : base(repInfo)
        {
            if (string.IsNullOrEmpty(branchName))
                throw new CmException("SWITCH_SELECTOR_ERROR_INVALID_RULE");

            branch = branchName;
        }

        /// <summary>
        /// For branch main this gives smartbranch "main".
        /// </summary>
        public override string GetSwitchRule()
        {
            return string.Format("smartbranch {0}", Quote(branch));
        }

        public string branch;
    }

    public class SwitchToLabelSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToLabelSelectorEntry(
            RepositoryInfo repInfo,
            string labelName)
            : base(repInfo)
        {
            if (string.IsNullOrEmpty(labelName))
                throw new CmException("SWITCH_SELECTOR_ERROR_INVALID_RULE");

            label = labelName;
        }

        public override string GetSwitchRule()
        {
            // The label keyword is followed by the quoted label name.
            return string.Format("label {0}", Quote(label));
        }

        public string label;
    }

    public class SwitchToChangesetSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToChangesetSelectorEntry(
            RepositoryInfo repInfo,
            string branchName,
            string changesetNumber)
            : base(repInfo)
        {
            if (string.IsNullOrEmpty(branchName) || string.IsNullOrEmpty(changesetNumber))
                throw new CmException("SWITCH_SELECTOR_ERROR_INVALID_RULE");

            branch = branchName;
            changeset = changesetNumber;
        }

        public override string GetSwitchRule()
        {
            // For branch main and changeset 42 this gives smartbranch "main" changeset "42"; the
            // changeset is quoted like the branch.
            return string.Format("smartbranch {0} changeset {1}", Quote(branch), Quote(changeset));
        }

        public string branch;
        public string changeset;
    }

    public class SwitchToShelveSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToShelveSelectorEntry(
            RepositoryInfo repInfo,
            string shelve)
            : base(repInfo)
        {
            if (string.IsNullOrEmpty(shelve))
                throw new CmException("SWITCH_SELECTOR_ERROR_INVALID_RULE");

            Shelve = shelve;
        }

        public override string GetSwitchRule()
        {
            // The shelve keyword is followed by the quoted shelve value.
            return string.Format("shelve {0}", Quote(Shelve));
        }

        public string Shelve;
    }
}
