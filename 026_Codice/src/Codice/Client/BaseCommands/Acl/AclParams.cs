/*
 * Reads the acl options from the command line once, in the constructor, and turns them into a SEID
 * and permission sets on demand. Seid and the eight permission properties keep their defaults
 * until CalculateSeid and CalculatePermissions run. The branch option is split at construction
 * into three lists, and each property read returns a new array copied from one of them.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Acl
{
    /// <summary>
    /// The options of an acl command: the user or group, the permission changes as lists of
    /// names with "+" (add, also with no sign) or "-" (remove), e.g. -allowed=+view,-read, the
    /// inheritance cuts and, for secured paths, the branches (--branches=main,+br,-old).
    /// </summary>
    public class AclParams
    {
        public AclParams(ICmdNotifier notifier, CommandLineArguments cla)
        {
            mNotifier = notifier;

            // Short and long forms are both read; the short one wins when both are given.
            mUser = cla["-user"] ?? cla["--user"];
            mGroup = cla["-group"] ?? cla["--group"];

            mAllowed = cla["-allowed"];
            mDenied = cla["-denied"];
            mOverrideAllowed = cla["-overrideallowed"];
            mOverrideDenied = cla["-overridedenied"];

            // These flags test only whether the option is present, so any value given with them is
            // ignored.
            CutInheritance = cla["-cut"] != null;
            CutInheritanceNoCopy = cla["-cutncpy"] != null;
            Delete = cla["--delete"] != null;

            ParseBranches(cla["--branches"]);
        }

        public SEID Seid { get; private set; }
        /// <summary>
        /// The user name wins over the group name when both are given.
        /// </summary>
        public string SeidName { get { return mUser ?? mGroup; } }

        public bool CutInheritance { get; private set; }
        public bool CutInheritanceNoCopy { get; private set; }
        public bool Delete { get; private set; }

        /// <summary>
        /// True when an inheritance cut is asked for and none of the four permission options is
        /// present.
        /// </summary>
        public bool OnlyCut
        {
            get
            {
                return (CutInheritance || CutInheritanceNoCopy) && !HasPermissionOptions();
            }
        }

        public Permissions GrantedAdded { get; private set; }
        public Permissions GrantedRemoved { get; private set; }
        public Permissions DeniedAdded { get; private set; }
        public Permissions DeniedRemoved { get; private set; }
        public Permissions OverrideGrantedAdded { get; private set; }
        public Permissions OverrideGrantedRemoved { get; private set; }
        public Permissions OverrideDeniedAdded { get; private set; }
        public Permissions OverrideDeniedRemoved { get; private set; }

        public string[] SecuredPathSpecBranches { get { return mSpecBranches.ToArray(); } }
        public string[] SecuredPathBranchesToAdd { get { return mBranchesToAdd.ToArray(); } }
        public string[] SecuredPathBranchesToRemove { get { return mBranchesToRemove.ToArray(); } }

        public bool CheckUserOrGroupSpecified()
        {
            return !string.IsNullOrEmpty(SeidName);
        }

        public bool CalculateSeid()
        {
            // The flag passed is true when no user was given, so the name comes from the group
            // option. A null SEID makes this return false.
            Seid = UserInfo.Get().GetSeidFromNameOnDefaultServer(SeidName, mUser == null);
            return Seid != null;
        }

        /// <summary>
        /// False when a permission name is unknown, or when there is nothing to change.
        /// </summary>
        public bool CalculatePermissions()
        {
            // The four options are parsed in order. The first unknown name stops the method and
            // leaves the later properties as they were.
            Permissions added, removed;

            if (!Parse(mAllowed, out added, out removed))
                return false;
            GrantedAdded = added;
            GrantedRemoved = removed;

            if (!Parse(mDenied, out added, out removed))
                return false;
            DeniedAdded = added;
            DeniedRemoved = removed;

            if (!Parse(mOverrideAllowed, out added, out removed))
                return false;
            OverrideGrantedAdded = added;
            OverrideGrantedRemoved = removed;

            if (!Parse(mOverrideDenied, out added, out removed))
                return false;
            OverrideDeniedAdded = added;
            OverrideDeniedRemoved = removed;

            // An option that is present but names nothing still counts here, because
            // HasPermissionOptions checks presence, not content.
            return HasPermissionOptions() || CutInheritance || CutInheritanceNoCopy;
        }

        /// <summary>
        /// With no user or group, a secured path command only edits the path's branches.
        /// </summary>
        public bool IsOnlyEditingSecuredPathObject()
        {
            return !CheckUserOrGroupSpecified();
        }

        bool HasPermissionOptions()
        {
            return mAllowed != null || mDenied != null ||
                mOverrideAllowed != null || mOverrideDenied != null;
        }

        /// <summary>
        /// Example: "a, +b, -c" gives added = a|b and removed = c. Names are trimmed before the
        /// sign is read, so spaces after commas are accepted. An empty value succeeds with no
        /// permissions.
        /// </summary>
        bool Parse(string value, out Permissions added, out Permissions removed)
        {
            added = Permissions.NO_PERMISSIONS;
            removed = Permissions.NO_PERMISSIONS;

            if (string.IsNullOrEmpty(value))
                return true;

            foreach (string rawName in value.Split(','))
            {
                string name = rawName.Trim();
                // A bare name with no sign counts as an add.
                bool bRemove = name.StartsWith("-");

                if (bRemove || name.StartsWith("+"))
                    name = name.Substring(1);

                Permissions permission;
                if (!ClientPermissions.GetPermissionFromName(name, out permission))
                {
                    // The notifier receives the unknown name without its sign; a null notifier is
                    // skipped.
                    if (mNotifier != null)
                        mNotifier.NotifyError(name);
                    return false;
                }

                // Flags are OR-ed, so a name repeated in the list has no extra effect.
                if (bRemove)
                    removed |= permission;
                else
                    added |= permission;
            }

            return true;
        }

        /// <summary>
        /// Example: "main,+br,-old" puts main in the spec branches, br in the branches to add and
        /// old in the branches to remove. Duplicates are kept as given.
        /// </summary>
        void ParseBranches(string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            foreach (string rawName in value.Split(','))
            {
                string name = rawName.Trim();

                if (name.StartsWith("+"))
                    mBranchesToAdd.Add(name.Substring(1));
                else if (name.StartsWith("-"))
                    mBranchesToRemove.Add(name.Substring(1));
                else
                    mSpecBranches.Add(name);
            }
        }

        readonly ICmdNotifier mNotifier;
        readonly string mUser;
        readonly string mGroup;
        readonly string mAllowed;
        readonly string mDenied;
        readonly string mOverrideAllowed;
        readonly string mOverrideDenied;
        /// <summary>
        /// These three lists are filled only by ParseBranches, during construction.
        /// </summary>
        readonly List<string> mSpecBranches = new List<string>();
        readonly List<string> mBranchesToAdd = new List<string>();
        readonly List<string> mBranchesToRemove = new List<string>();
    }
}
