/*
 * Collects an ACL and every ACL it inherits from into a flat list, then prints them all at once.
 * CalcExtendedAclInfo can be called for several objects, and each call adds to the same list. It
 * walks inheritance depth first, so an ACL always comes before the ones it inherits.
 * NotifyExtendedAcl serializes the list as XML when an XML config was given. Otherwise it writes
 * text to the console printer, and with neither it does nothing.
 */
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Unlike ShortAclDisplayInfo, every ACL of the chain is shown on its own, with the
    /// granted, denied and override sets of each entry.
    /// </summary>
    public class ExtendedAclDisplayInfo
    {
        public ExtendedAclDisplayInfo(IConsolePrinter consolePrinter, XmlOutputConfig xmlOutputConfig)
        {
            mXmlOutputConfig = xmlOutputConfig;
            mConsolePrinter = consolePrinter;
        }

        public void CalcExtendedAclInfo(AclInfo info, string server, WorkspaceInfo wkInfo)
        {
            SpecGenerator specGenerator = new SpecGenerator();

            Acl acl = new Acl();
            acl.AclId = info.AclId;
            // The object is shown by its spec, built from the creator object for this server and
            // workspace.
            acl.Object = specGenerator.GetSpecFromObjectInfo(info.CreatorObject, server, wkInfo);
            mAcls.Add(acl);

            // With no entries, the ACL is still listed, with an empty entry list.
            if (info.Entries != null)
            {
                foreach (AclEntry entry in info.Entries)
                {
                    Entry result = new Entry();
                    result.User = AclSeidName.GetPrintableSeidName(server, entry.Seid);
                    result.Granted = GetNames(entry.Perm.Granted);
                    result.Denied = GetNames(entry.Perm.Denied);
                    result.OverrideGranted = GetNames(entry.Perm.OverrideGranted);
                    result.OverrideDenied = GetNames(entry.Perm.OverrideDenied);
                    acl.Entries.Add(result);
                }
            }

            if (info.Inheritance == null)
                return;

            // Recurses into each inherited ACL, adding it before its own inherited ones. Example:
            // A inherits B and C, and B inherits D, so the list is A, B, D, C.
            foreach (AclInfo inheritedInfo in info.Inheritance)
                CalcExtendedAclInfo(inheritedInfo, server, wkInfo);
        }

        public void NotifyExtendedAcl()
        {
            // XML output keeps empty permission sets as empty strings; the text output below
            // leaves them out.
            if (mXmlOutputConfig != null)
            {
                XmlOutputSerializer.Serialize(mXmlOutputConfig, mAcls, "ExtendedAcl");
                return;
            }

            if (mConsolePrinter == null)
                return;

            StringBuilder result = new StringBuilder();
            foreach (Acl acl in mAcls)
            {
                // Text layout: the ACL line, then each user indented two spaces and each non-empty
                // set indented four, as in 'ACL: 7 (spec)', '  user', '    Granted: a, b'.
                result.AppendLine(string.Format("ACL: {0} ({1})", acl.AclId, acl.Object));

                foreach (Entry entry in acl.Entries)
                {
                    result.AppendLine("  " + entry.User);
                    AppendSet(result, "Granted", entry.Granted);
                    AppendSet(result, "Denied", entry.Denied);
                    AppendSet(result, "OverrideGranted", entry.OverrideGranted);
                    AppendSet(result, "OverrideDenied", entry.OverrideDenied);
                }
            }

            mConsolePrinter.WriteLine(result.ToString());
        }

        static string GetNames(Permissions permissions)
        {
            // No permissions give an empty string, which AppendSet then skips.
            return string.Join(", ", ClientPermissions.GetPermissionNames(permissions).ToArray());
        }

        static void AppendSet(StringBuilder result, string name, string permissions)
        {
            if (string.IsNullOrEmpty(permissions))
                return;

            result.AppendLine(string.Format("    {0}: {1}", name, permissions));
        }

        public class Acl
        {
            public long AclId;
            public string Object;
            public List<Entry> Entries = new List<Entry>();
        }

        public class Entry
        {
            public string User;
            public string Granted;
            public string Denied;
            public string OverrideGranted;
            public string OverrideDenied;
        }

        readonly List<Acl> mAcls = new List<Acl>();

        XmlOutputConfig mXmlOutputConfig;
        IConsolePrinter mConsolePrinter;
    }
}
