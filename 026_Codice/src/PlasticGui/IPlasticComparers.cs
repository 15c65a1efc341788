/*
 * Comparers used to sort repositories, branches, numbers, dates, search results, security members
 * and configuration tree nodes. Most follow the same shape: settle nulls first, then move special
 * entries to the front, and only then compare names or values. Special entries include true
 * values, directories, the everybody and owner entries, and groups. The untyped comparers cast
 * their object arguments directly, so they must receive the exact boxed type they expect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;

namespace PlasticGui
{
    /// <summary>
    /// True sorts before false, so in an ascending sort the true entries come first. Both arguments
    /// must be boxed bools.
    /// </summary>
    public class BoolComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            bool leftCheck = (bool)x;
            bool rightCheck = (bool)y;

            if (leftCheck == rightCheck)
                return 0;

            if (leftCheck && !rightCheck)
                return -1;

            return 1;
        }
    }

    /// <summary>
    /// Null specs sort after non-null ones. The rest compare by their string form, ignoring case
    /// under the invariant culture.
    /// </summary>
    public class RepositoryComparer : IComparer<RepositorySpec>
    {
        public int Compare(
            RepositorySpec repSpecX,
            RepositorySpec repSpecY)
        {
            if (repSpecX == null && repSpecY == null)
                return 0;

            if (repSpecX == null)
                return 1;

            if (repSpecY == null)
                return -1;

            return string.Compare(
                repSpecX.ToString(),
                repSpecY.ToString(),
                true,
                CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Both interface entry points share the static Compare. Through the untyped one, an object
    /// that is not a RepositoryInfo becomes null via 'as' and sorts as a null.
    /// </summary>
    public class RepositoryNameComparer : IComparer, IComparer<RepositoryInfo>
    {
        int IComparer<RepositoryInfo>.Compare(RepositoryInfo x, RepositoryInfo y)
        {
            return Compare(x, y);
        }

        int IComparer.Compare(
            object x,
            object y)
        {
            return Compare(x as RepositoryInfo, y as RepositoryInfo);
        }

        static int Compare(
            RepositoryInfo repInfX,
            RepositoryInfo repInfY)
        {
            if (repInfX == null && repInfY == null)
                return 0;

            if (repInfX == null && repInfY != null)
                return -1;

            if (repInfX != null && repInfY == null)
                return 1;

            // Deleted repositories go after live ones. Within each group, names compare with
            // string.CompareTo, which is culture-sensitive.
            bool isDeleted1 = RepositoryInfo.IsDeleted(repInfX);
            bool isDeleted2 = RepositoryInfo.IsDeleted(repInfY);

            if (isDeleted1 && !isDeleted2)
                return 1;

            if (!isDeleted1 && isDeleted2)
                return -1;

            return repInfX.Name.CompareTo(repInfY.Name);
        }
    }

    public class BranchComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var branch1 = (BranchInfo)x;
            var branch2 = (BranchInfo)y;

            if (branch1 == null && branch2 == null)
                return 0;

            if (branch1 == null || branch2 == null)
                return 1;

            // Names compare with string.Compare, which is culture-sensitive and case-sensitive.
            return string.Compare(branch1.Name, branch2.Name);
        }
    }

    public class PositiveLongComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Both values must be boxed longs; a boxed int fails this cast. Example: 5, -1 and 2
            // sort as 2, 5, -1, and two negatives count as equal.
            long left = (long)x;
            long right = (long)y;

            //negative is placed at the end of the list
            if (left < 0 && right < 0)
                return 0;
            if (left < 0)
                return 1;
            if (right < 0)
                return -1;

            if (left < right)
                return -1;

            if (left > right)
                return 1;

            return 0;
        }
    }

    public class PathSearchResultComparer : IComparer<PathSearchResult>
    {
        public int Compare(
            PathSearchResult x,
            PathSearchResult y)
        {
            // Directories come first. Then names compare case-insensitively under the invariant
            // culture, and the full path breaks ties between equal names.
            int iComparerResult = mBoolComparer.Compare(x.IsDirectory, y.IsDirectory);

            if (iComparerResult != 0)
                return iComparerResult;

            iComparerResult = mTextComparer.Compare(x.Name, y.Name);

            if (iComparerResult != 0)
                return iComparerResult;

            return mTextComparer.Compare(x.FullPath, y.FullPath);            
        }

        IComparer mBoolComparer = new BoolComparer();
        IComparer mTextComparer = new CaseInsensitiveComparer(
            CultureInfo.InvariantCulture);
    }

    public class SecurityMemberComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var memberX = (SecurityMember)x;
            var memberY = (SecurityMember)y;

            if (memberX == null && memberY == null)
                return 0;
            
            if (memberX == null && memberY != null)
                return -1;

            if (memberX != null && memberY == null)
                return 1;

            // Nulls sort first, then the everybody member, then the owner member, then the rest by
            // name. Members are matched by their name string only.
            bool isXEverybody = memberX.Name == SEIDConsts.EVERYBODY_SEID_NAME;
            bool isYEverybody = memberY.Name == SEIDConsts.EVERYBODY_SEID_NAME;
            if (isXEverybody && !isYEverybody)
                return -1;
            if (!isXEverybody && isYEverybody)
                return 1;

            bool isXOwner = memberX.Name == SEIDConsts.OWNER_SEID_NAME;
            bool isYOwner = memberY.Name == SEIDConsts.OWNER_SEID_NAME;
            if (isXOwner && !isYOwner)
                return -1;
            if (!isXOwner && isYOwner)
                return 1;

            return memberX.Name.CompareTo(memberY.Name);
        }
    }

    /// <summary>
    /// Orders SEIDs with nulls first, then everybody, then owner, then groups before users. Finally
    /// it compares printable names ordinally, ignoring case.
    /// </summary>
    public class SeidComparer : IComparer
    {
        public SeidComparer(string server)
        {
            mServer = server;
        }

        public int Compare(object x, object y)
        {
            var seidX = (SEID)x;
            var seidY = (SEID)y;

            if (seidX == null && seidY == null)
                return 0;

            if (seidX == null && seidY != null)
                return -1;

            if (seidX != null && seidY == null)
                return 1;

            bool isXEverybody = seidX.Equals(SEIDConsts.EVERYBODY_SEID);
            bool isYEverybody = seidY.Equals(SEIDConsts.EVERYBODY_SEID);

            if (isXEverybody && !isYEverybody)
                return -1;
            if (isYEverybody && !isXEverybody)
                return 1;

            bool isXOwner = seidX.Equals(SEIDConsts.OWNER_SEID);
            bool isYOwner = seidY.Equals(SEIDConsts.OWNER_SEID);

            if (isXOwner && !isYOwner)
                return -1;
            if (isYOwner && !isXOwner)
                return 1;

            if (seidX.IsGroup && !seidY.IsGroup)
                return -1;
            if (seidY.IsGroup && !seidX.IsGroup)
                return 1;

            // Printable names are looked up with the server given at construction.
            string nameX = AclSeidName.GetPrintableSeidName(
                mServer, seidX);
            string nameY = AclSeidName.GetPrintableSeidName(
                mServer, seidY);

            return string.Compare(
                nameX, nameY,
                System.StringComparison.OrdinalIgnoreCase);
        }

        readonly string mServer;
    }

    public class DateTimeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Arguments may be boxed DateTime values or null. Null dates sort before any real
            // date.
            DateTime? date1 = (DateTime?)x;
            DateTime? date2 = (DateTime?)y;

            if (date1 == null && date2 == null)
                return 0;

            if (date1 == null && date2 != null)
                return -1;

            if (date1 != null && date2 == null)
                return 1;

            return date1.Value.CompareTo(date2.Value);
        }
    }

    public class ConfigurationTreeNodeItemComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Nulls sort first, then directories before files, then non-private before private
            // nodes, and finally names without regard to case.
            if (x == null && y == null)
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            var node1 = (ConfigurationTreeNode)x;
            var node2 = (ConfigurationTreeNode)y;

            if (node1.IsDirectory && !node2.IsDirectory)
                return -1;
            if (!node1.IsDirectory && node2.IsDirectory)
                return 1;

            if (!(node1 is PrivateConfigurationTreeNode) &&
                node2 is PrivateConfigurationTreeNode)
                return -1;
            if (node1 is PrivateConfigurationTreeNode &&
                !(node2 is PrivateConfigurationTreeNode))
                return 1;

            return mNameComparer.Compare(node1.Name, node2.Name);
        }

        /// <summary>
        /// The parameterless CaseInsensitiveComparer uses the culture that is current when it is
        /// built, here once for the whole class.
        /// </summary>
        static CaseInsensitiveComparer mNameComparer =
            new CaseInsensitiveComparer();
    }

    public class ConfigurationTreeNodeStatusComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            var node1 = (ConfigurationTreeNode)x;
            var node2 = (ConfigurationTreeNode)y;

            if (node1.IsDirectory && !node2.IsDirectory)
                return -1;
            if (!node1.IsDirectory && node2.IsDirectory)
                return 1;

            // Directories still come first. After that, nodes are ordered by Status through its
            // own CompareTo.
            return node1.Status.CompareTo(node2.Status);
        }

        static CaseInsensitiveComparer mStatusComparer =
            new CaseInsensitiveComparer();
    }
}
