/*
 * Describes what a selector points at (a shelve, label, changeset or branch) plus a repository
 * spec. One kind wins, in the order shelve, label, changeset, then branch, decided by which of the
 * string fields is non-empty. All three naming methods follow that order.
 */
namespace PlasticGui
{
    public class SelectorInformation
    {
        public bool IsChangeset
        {
            get
            {
                return !string.IsNullOrEmpty(ChangesetNumber);
            }
        }

        public bool IsShelve
        {
            get
            {
                return !string.IsNullOrEmpty(ShelveNumber);
            }
        }

        public bool IsLabel
        {
            get
            {
                return !string.IsNullOrEmpty(LabelName);
            }
        }

        /// <summary>
        /// True whenever the other three fields are null or empty, even if BranchName is empty too.
        /// </summary>
        public bool IsBranch
        {
            get
            {
                return !IsShelve && !IsLabel && !IsChangeset;
            }
        }

        public string GetObjectName()
        {
            if (!string.IsNullOrEmpty(ShelveNumber))
                return PlasticLocalization.GetString(PlasticLocalization.Name.Shelve);

            if (!string.IsNullOrEmpty(LabelName))
                return PlasticLocalization.GetString(PlasticLocalization.Name.Label);

            if (!string.IsNullOrEmpty(ChangesetNumber))
                return PlasticLocalization.GetString(PlasticLocalization.Name.Changeset);

            return PlasticLocalization.GetString(PlasticLocalization.Name.Branch);
        }

        public string GetObjectSpec()
        {
            return IsShelve ? ShelveNumber :
                IsLabel ? LabelName :
                IsChangeset ? ChangesetNumber :
                BranchName;
        }

        /// <summary>
        /// For example, ChangesetNumber "5" with ShelveNumber and LabelName empty yields "cs:5"; if
        /// LabelName were also set, the label would win.
        /// </summary>
        public string GetPrefixedObjectSpec()
        {
            return IsShelve ? "sh:" + ShelveNumber :
                IsLabel ? "lb:" + LabelName :
                IsChangeset ? "cs:" + ChangesetNumber :
                "br:" + BranchName;
        }

        public string BranchName;
        public string LabelName;
        public string ChangesetNumber;
        public string ShelveNumber;
        public string RepSpec;

        /// <summary>
        /// All fields are empty strings, so this instance counts as a branch and its prefixed spec
        /// is "br:".
        /// </summary>
        public static SelectorInformation Empty = new SelectorInformation
        {
            BranchName = string.Empty,
            LabelName = string.Empty,
            ChangesetNumber = string.Empty,
            ShelveNumber = string.Empty,
            RepSpec = string.Empty
        };
    }
}
