/*
 * Flattens an object's ACL and every ACL it inherits into one table of per-user permission rows,
 * then prints that table as serialized XML or as aligned console text. CalcAclInfo must be called
 * first. It recurses through the inheritance chain and adds a row for each permission name in each
 * entry's four permission sets, keyed by user, permission and the creator object's spec. NotifyAcl
 * then reads the accumulated table. XML output takes precedence over the console printer, and with
 * neither configured nothing is written.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class ShortAclDisplayInfo
    {
        public ShortAclDisplayInfo(IConsolePrinter consolePrinter, XmlOutputConfig xmlOutputConfig)
        {
            mXmlOutputConfig = xmlOutputConfig;
            mConsolePrinter = consolePrinter;
        }

        public void CalcAclInfo(
            AclInfo info, string server, WorkspaceInfo wkInfo, bool isInherited)
        {
            // The first call is the top-level one, whose isInherited is the caller's "not owner"
            // flag; the recursive calls run after it and leave the object's own ACL in place.
            if (mAclInfo == null)
                mAclInfo = info;

            SpecGenerator specGenerator = new SpecGenerator();

            // Each entry adds its override sets first with both flags false, then granted, then
            // denied, so the later set decides the flags for a repeated key; a permission in both
            // Granted and Denied ends up denied.
            if ((info.Entries != null) && (info.Entries.Length > 0))
            {
                // The creator's spec fills the inherited-from column for every row taken from this
                // ACL.
                string creator = specGenerator.GetSpecFromObjectInfo(info.CreatorObject, server, wkInfo);

                foreach (AclEntry entry in info.Entries)
                {
                    CalcPermissions(
                        server, entry, entry.Perm.OverrideGranted, false, false, isInherited, creator);

                    CalcPermissions(
                        server, entry, entry.Perm.OverrideDenied, false, false, isInherited, creator);

                    CalcPermissions(
                        server, entry, entry.Perm.Granted, true, false, isInherited, creator);

                    CalcPermissions(
                        server, entry, entry.Perm.Denied, false, true, isInherited, creator);
                }
            }

            if ((info.Inheritance != null) && (info.Inheritance.Length > 0))
            {
                // Inherited ACLs are processed with isInherited set, at any depth of the chain.
                foreach (AclInfo inheritedInfo in info.Inheritance)
                CalcAclInfo(inheritedInfo, server, wkInfo, true);
            }
        }

        public void NotifyAcl()
        {
            if (mXmlOutputConfig != null)
            {
                // mAclInfo is the object's own ACL, assigned by the top-level CalcAclInfo call.
                // CalcAclInfo must run before this call.
                AclEntries aclEntries = new AclEntries(mAclInfo.AclId, mTable.Values);
                XmlOutputSerializer.Serialize(mXmlOutputConfig, aclEntries);
                return;
            }

            if (mConsolePrinter == null)
                return;

            StringBuilder finalString = new StringBuilder();
            finalString.AppendLine(string.Format("ACL: {0}", mAclInfo.AclId));

            int userMaxLen = GetMaximumPermissionEntryUserLength(mTable.Values);
            // The user column is two characters wider than the longest user name; for a longest
            // name of 5 characters the first field becomes {0,-7}, while the other columns have
            // fixed widths.
            string formatString = "{0,-" + (userMaxLen + 2) + "}{1,-19}{2,-9}{3,-8}{4,-15}\n";

            finalString.Append(
                string.Format(formatString,
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UserKey),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.PermissionKey),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.AllowedKey),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DeniedKey),
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.InheritedFromKey)));

            foreach (PermissionEntry entry in mTable.Values)
            {
                GetEntryString(formatString, finalString, entry);
            }

            mConsolePrinter.WriteLine(finalString.ToString());
        }

        void CalcPermissions(string server, AclEntry entry,
            Permissions permissions, bool bGranted, bool bDenied,
            bool isInherited, string inheritedFrom)
        {
            List<string> permNames = ClientPermissions.GetPermissionNames(permissions);

            PermissionEntry gr;
            foreach (string perm in permNames)
            {
                gr = new PermissionEntry(
                    AclSeidName.GetPrintableSeidName(server, entry.Seid),
                    perm, bGranted, bDenied, isInherited, inheritedFrom);

                Add(gr);
            }
        }

        void Add(PermissionEntry entry)
        {
            // SortedList keeps rows ordered by this combined key, which fixes the printed order of
            // the table.
            string key = entry.User + entry.Permission + entry.InheritedFrom;

            // The non-generic SortedList indexer returns null for a missing key, so this detects a
            // new row; an existing row keeps its text but takes the newer Allowed and Denied
            // flags.
            if (mTable[key] == null)
            {
                mTable.Add(key, entry);
            }
            else
            {
                (mTable[key] as PermissionEntry).Denied = entry.Denied;
                (mTable[key] as PermissionEntry).Allowed = entry.Allowed;
            }
        }

        static void GetEntryString(
            string formatString, StringBuilder result, PermissionEntry entry)
        {
            // Allowed takes precedence over Denied when both are set; a row with neither flag
            // prints blank allowed and denied columns, which is how override-only permissions
            // appear.
            if (entry.Allowed == true)
            {
                result.Append(
                    string.Format(formatString, entry.User, entry.Permission,
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Yes),
                        "", entry.InheritedFrom));

                return;
            }

            if (entry.Denied == true)
            {
                result.Append(
                    string.Format(formatString, entry.User, entry.Permission,
                        "", BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Yes),
                        entry.InheritedFrom));

                return;
            }

            result.Append(
                string.Format(formatString, entry.User, entry.Permission, "", "", entry.InheritedFrom));
        }

        static int GetMaximumPermissionEntryUserLength(ICollection permissionEntries)
        {
            // Returns 0 for an empty table, which gives a user column of width 2.
            int length = 0;
            foreach (PermissionEntry entry in permissionEntries)
                length = System.Math.Max(length, entry.User.Length);

            return length;
        }

        SortedList mTable = new SortedList();

        AclInfo mAclInfo;
        XmlOutputConfig mXmlOutputConfig;
        IConsolePrinter mConsolePrinter;
    }

    /// <summary>
    /// Groups the flattened rows by user name into one PermissionList per user, the shape that is
    /// serialized for XML output.
    /// </summary>
    public class AclEntries
    {
        public long AclId;
        public List<PermissionList> List;
        Dictionary<string, PermissionList> mList;

        public AclEntries() { }

        public AclEntries(long aclId, ICollection list)
        {
            AclId = aclId;
            mList = new Dictionary<string, PermissionList>();

            foreach (PermissionEntry value in list)
            {
                // A user's first row creates that user's list; later rows for the same user are
                // appended, keeping the table's key order within each user.
                if (!mList.ContainsKey(value.User))
                {
                    mList[value.User] = new PermissionList();
                    mList[value.User].UserName = value.User;
                }

                mList[value.User].Permissions.Add(value);
            }

            List = new List<PermissionList>();
            foreach (PermissionList permList in mList.Values)
            {
                List.Add(permList);
            }
        }
    }
}
