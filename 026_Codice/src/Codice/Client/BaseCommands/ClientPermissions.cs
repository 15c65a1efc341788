/*
 * Keeps a fixed table of permission entries and answers lookups over it. It maps a flag to its
 * command-line name or localized description, a name back to its flag, and a combined flag set to
 * the names it fully contains. It also finds the permissions whose type list covers an object's
 * runtime type. The static constructor fills the table once, and the lookups walk it in table
 * order, so that order sets the order of every returned list. Each scan skips the purge entry
 * while ClientConfig reports purge as disabled, so purge then has no name, description, reverse
 * lookup or applicability, and the "all" entry is left out of printable and applicability results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ClientPermissions
    {
        /// <summary>
        /// Entries are written by explicit index into an array of 31, so adding a permission means
        /// growing the array and filling the new slot. Every slot must be set, because the scans
        /// read each entry's fields with no null check. Each entry's type list names the object
        /// kinds the permission can be set on; ApplicablePermission matches it later, subclasses
        /// included.
        /// </summary>
        static ClientPermissions()
        {
            mPermissionNames = new PermissionName[31];
            mPermissionNames[0] = new PermissionName(Permissions.configlocks, "configlocks",
                                                     BaseCommandsLocalization.GetString(
                                                        BaseCommandsLocalization.Name.Configlocks),
                                                     new Type[] { typeof(RepositoryServerInfo), typeof(RepositoryInfo) });

            // chgperm and chgowner are the only entries that list RepObjectInfo, so they apply to
            // any object whose type derives from it, besides the server and repository.
            mPermissionNames[1] = new PermissionName(Permissions.chgperm, "chgperm",
                                                     BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.Chgperm),
                                                     new Type[] { typeof(RepositoryServerInfo), typeof(RepositoryInfo), typeof(RepObjectInfo) });

            mPermissionNames[2] = new PermissionName(Permissions.chgowner, "chgowner",
                                                     BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.Chgowner),
                                                     new Type[] { typeof(RepositoryServerInfo), typeof(RepositoryInfo), typeof(RepObjectInfo) });

            // view and read carry the widest list, seven types including SecuredPathInfo. rename,
            // changecomment, rmattr and applyattr use the same list without SecuredPathInfo.
            mPermissionNames[3] = new PermissionName(Permissions.view, "view",
                                                     BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.View), new Type[] {
                                                           typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                           typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo),
                                                           typeof(CM.Common.AttributeInfo),typeof(CM.Common.LinkInfo),
                                                           typeof(CM.Common.SecuredPathInfo)});

            mPermissionNames[4] = new PermissionName(Permissions.read, "read",
                BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.Read), new Type[] {
                                                           typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                           typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo),
                                                           typeof(CM.Common.AttributeInfo),typeof(CM.Common.LinkInfo),
                                                           typeof(CM.Common.SecuredPathInfo)});

            mPermissionNames[5] = new PermissionName(Permissions.rename, "rename",
                BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.Rename), new Type[] {
                                                           typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                           typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo),
                                                           typeof(CM.Common.AttributeInfo),typeof(CM.Common.LinkInfo)});

            mPermissionNames[6] = new PermissionName(Permissions.changecomment, "changecomment",
                BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.Changecomment), new Type[] {
                                                           typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                           typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo),
                                                           typeof(CM.Common.AttributeInfo),typeof(CM.Common.LinkInfo)});

            mPermissionNames[7] = new PermissionName(Permissions.mkrepository, "mkrepository",
                BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.Mkrepository), new Type[] {
                                                           typeof(CM.Common.RepositoryServerInfo)});

            mPermissionNames[8] = new PermissionName(Permissions.rmrepository, "rmrepository",
                BaseCommandsLocalization.GetString(
                                                       BaseCommandsLocalization.Name.Rmrepository), new Type[] {
                                                           typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo)});

            mPermissionNames[9] = new PermissionName(Permissions.rmchangeset, "rmchangeset",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Rmchangeset),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                            typeof(CM.Common.BranchInfo)});

            mPermissionNames[10] = new PermissionName(Permissions.rmlabel, "rmlabel",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Rmlabel),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                            typeof(CM.Common.MarkerInfo)});

            mPermissionNames[11] = new PermissionName(Permissions.rmtrigger, "rmtrigger",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Rmtrigger),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                            typeof(CM.Common.TriggerInfo)});

            mPermissionNames[12] = new PermissionName(Permissions.rmattr, "rmattr",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Rmattr),
                                                        new Type[] { typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                                     typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo),
                                                                     typeof(CM.Common.AttributeInfo),typeof(CM.Common.LinkInfo)});

            mPermissionNames[13] = new PermissionName(Permissions.mkchildbranch, "mkchildbranch",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Mkchildbranch),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                            typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo)});

            // The stored name is "mktop-levelbranch", with a hyphen. GetPermissionFromName
            // compares names exactly, so a caller must pass that spelling to resolve this flag.
            mPermissionNames[14] = new PermissionName(Permissions.mktoplevelbranch, "mktop-levelbranch",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Mktoplevelbranch),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo)});

            mPermissionNames[15] = new PermissionName(Permissions.mklabel, "mklabel",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Mklabel),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo)});

            mPermissionNames[16] = new PermissionName(Permissions.mkattr, "mkattr", 
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Mkattr),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo)});

            mPermissionNames[17] = new PermissionName(Permissions.mktrigger, "mktrigger",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Mktrigger),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo)});

            mPermissionNames[18] = new PermissionName(Permissions.mergefrom, "mergefrom",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Mergefrom), new Type[] {
                                                        typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                        typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo)});

            mPermissionNames[19] = new PermissionName(Permissions.applylabel, "applylabel",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Applylabel), new Type[] {
                                                        typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                        typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo)});

            mPermissionNames[20] = new PermissionName(Permissions.applyattr, "applyattr",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Applyattr), new Type[] {
                                                        typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                        typeof(CM.Common.BranchInfo),typeof(CM.Common.MarkerInfo),
                                                        typeof(CM.Common.AttributeInfo),typeof(CM.Common.LinkInfo)});

            mPermissionNames[21] = new PermissionName(Permissions.replicateread, "replicateread",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Replicateread), new Type[] {
                                                        typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                        typeof(CM.Common.BranchInfo)});

            mPermissionNames[22] = new PermissionName(Permissions.replicatewrite, "replicatewrite",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Replicatewrite), new Type[] {
                                                        typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                        typeof(CM.Common.BranchInfo)});

            // add, change, move, rm and ci share one list: server, repository, branch and secured
            // path.
            mPermissionNames[23] = new PermissionName(Permissions.add, "add",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Add), new Type[] {
                                                        typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                        typeof(CM.Common.BranchInfo),typeof(CM.Common.SecuredPathInfo)});

            mPermissionNames[24] = new PermissionName(Permissions.change, "change",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Change),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                            typeof(CM.Common.BranchInfo),typeof(CM.Common.SecuredPathInfo)});

            mPermissionNames[25] = new PermissionName(Permissions.move, "move",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Move),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                            typeof(CM.Common.BranchInfo),typeof(CM.Common.SecuredPathInfo)});

            mPermissionNames[26] = new PermissionName(Permissions.rm, "rm",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Rm),
                                                        new Type[] {
                                                            typeof(CM.Common.RepositoryServerInfo),typeof(CM.Common.RepositoryInfo),
                                                            typeof(CM.Common.BranchInfo),typeof(CM.Common.SecuredPathInfo)});

            mPermissionNames[27] = new PermissionName(Permissions.ci, "ci",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Ci),
                                                        new Type[] { typeof(CM.Common.RepositoryServerInfo),
                                                           typeof(CM.Common.RepositoryInfo),
                                                           typeof(CM.Common.BranchInfo),
                                                           typeof(CM.Common.SecuredPathInfo)});

            mPermissionNames[28] = new PermissionName(Permissions.advancedquery, "advancedquery",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Advancedquery),
                                                        new Type[] { typeof(CM.Common.RepositoryServerInfo),
                                                           typeof(CM.Common.RepositoryInfo)});

            // purge is set on the server only. Every method drops this entry while ClientConfig
            // reports purge as disabled.
            mPermissionNames[29] = new PermissionName(Permissions.purge, "purge",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Purge),
                new Type[] { typeof(RepositoryServerInfo) });

            // The "all" entry maps ALL_PERMISSIONS and has a null type list, which
            // ApplicablePermission treats as matching any object. The applicability methods
            // therefore skip it by name.
            mPermissionNames[30] = new PermissionName(Permissions.ALL_PERMISSIONS, "all",
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.All), null);
        }

        /// <summary>
        /// Returns the name of the first entry whose flag equals permission exactly. A combined
        /// value yields null unless it equals some entry's flag; ALL_PERMISSIONS, for example,
        /// reaches the "all" entry. Purge yields null while purge is disabled.
        /// </summary>
        public static string GetPermissionName(Permissions permission)
        {
            foreach (PermissionName permissionName in mPermissionNames)
            {
                // ClientConfig is queried on every iteration, not once per call, and the other
                // lookups repeat the same check.
                if (!Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled() && permissionName.Permission == Permissions.purge)
                    continue;

                if (permissionName.Permission == permission)
                    return permissionName.Name;
            }

            return null;
        }

        /// <summary>
        /// Uses the same exact-match scan as GetPermissionName. It returns the localized text that
        /// was resolved when the static constructor built the table.
        /// </summary>
        public static string GetPermissionDescription(Permissions permission)
        {
            foreach (PermissionName permissionName in mPermissionNames)
            {
                if (permissionName.Permission == Permissions.purge &&
                    !Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled())
                    continue;

                if (permissionName.Permission == permission)
                    return permissionName.Description;
            }

            return null;
        }

        /// <summary>
        /// Reverse lookup that compares the stored names case-sensitively. permission is set to
        /// NO_PERMISSIONS before the scan, so it holds that value whenever false is returned, e.g.
        /// for "Read", or for "purge" while purge is disabled. "all" resolves to ALL_PERMISSIONS.
        /// </summary>
        public static bool GetPermissionFromName(string permissionName,
            out Permissions permission)
        {
            permission = Permissions.NO_PERMISSIONS;
            foreach (PermissionName pn in mPermissionNames)
            {
                if (pn.Permission == Permissions.purge &&
                    !Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled())
                    continue;

                if (pn.Name == permissionName)
                {
                    permission = pn.Permission;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ALL_PERMISSIONS short-circuits to just "all" instead of listing every entry. Otherwise
        /// an entry is included when all of its bits are set in permissions. A value holding both
        /// view and read therefore lists "view" then "read", in table order, whatever their bit
        /// positions.
        /// </summary>
        public static List<string> GetPermissionNames(Permissions permissions)
        {
            List<string> perms = new List<string>();

            if (permissions == Permissions.ALL_PERMISSIONS)
            {
                perms.Add("all");
                return perms;
            }

            foreach (PermissionName permissionName in mPermissionNames)
            {
                if (permissionName.Permission == Permissions.purge &&
                    !Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled())
                    continue;

                if ((permissionName.Permission & permissions)
                    == permissionName.Permission)
                    perms.Add(permissionName.Name);
            }
            return perms;
        }

        /// <summary>
        /// Builds one row per entry except "all" (and purge while disabled), so the set of rows
        /// never depends on the arguments. Granted and Denied use the same subset test separately.
        /// An entry contained in both masks is reported as both, and one in neither as neither.
        /// </summary>
        public static List<PrintablePermission> GetPrintablePermissionList(Permissions granted, Permissions denied)
        {
            List<PrintablePermission> permissions = new List<PrintablePermission>();
            foreach (PermissionName permName in mPermissionNames)
            {
                if (permName.Permission == Permissions.purge && 
                    !Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled())
                    continue;

                if (permName.Name == "all")
                    continue;

                bool gr = false;
                bool dn = false;
                if ((permName.Permission & granted) == permName.Permission)
                {
                    gr = true;
                }
                if ((permName.Permission & denied) == permName.Permission)
                {
                    dn = true;
                }

                permissions.Add(new PrintablePermission(permName.Name, gr, dn));
            }

            return permissions;
        }

        /// <summary>
        /// Joins every visible name, "all" included, with a newline after each, so a non-empty
        /// result ends with a newline.
        /// </summary>
        public static string GetAllPermissionNames()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PermissionName permissionName in mPermissionNames)
            {
                if (permissionName.Permission == Permissions.purge &&
                    !Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled())
                    continue;

                sb.Append(permissionName.Name);
                sb.Append("\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Collects, in table order, each flag whose type list accepts obj's runtime type; "all" is
        /// excluded even though it would match anything. For example, an object whose runtime type
        /// is TriggerInfo gets rmtrigger through its own type, plus any entry that lists one of its
        /// base types.
        /// </summary>
        public static List<Permissions> GetApplicablePermissionsList(ObjectInfo obj)
        {
            List<Permissions> permissions = new List<Permissions>();

            foreach (PermissionName permList in mPermissionNames)
            {
                if (permList.Permission == Permissions.purge &&
                    !Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled())
                    continue;

                if (permList.Name == "all")
                    continue;

                if (ApplicablePermission(obj, permList.ApplicableObjects))
                    permissions.Add(permList.Permission);
            }

            return permissions;
        }

        /// <summary>
        /// Makes the same selection as GetApplicablePermissionsList but ORs the flags into one
        /// value starting from NO_PERMISSIONS. That starting value is returned when no entry
        /// applies.
        /// </summary>
        public static Permissions GetApplicablePermissions(ObjectInfo obj)
        {
            Permissions permissions = Permissions.NO_PERMISSIONS;

            foreach (PermissionName permList in mPermissionNames)
            {
                if (permList.Permission == Permissions.purge &&
                    !Codice.Client.Common.ClientConfig.Get().IsPurgeEnabled())
                    continue;

                if (permList.Name == "all")
                    continue;

                if (ApplicablePermission(obj, permList.ApplicableObjects))
                    permissions |= permList.Permission;
            }

            return permissions;
        }

        /// <summary>
        /// A null list means the permission applies to every object. Otherwise IsAssignableFrom
        /// accepts obj when its runtime type is t, derives from t or implements it, so listing a
        /// base type covers all of its subclasses. obj must be non-null whenever the list is
        /// non-null, because GetType is called on it.
        /// </summary>
        static bool ApplicablePermission(ObjectInfo obj, Type[] types)
        {
            if (types == null)
                return true;

            foreach (Type t in types)
            {
                if (t.IsAssignableFrom(obj.GetType()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// One table row: the flag, its command-line name, its localized description and the
        /// accepted object types, where null types means any object.
        /// </summary>
        public class PermissionName
        {
            public Permissions Permission;
            public string Name;
            public string Description;
            public Type[] ApplicableObjects;

            public PermissionName(Permissions permission, string name, string description,
                Type[] objects)
            {
                Permission = permission;
                Name = name;
                Description = description;
                ApplicableObjects = objects;
            }
        }

        /// <summary>
        /// Row produced by GetPrintablePermissionList. Granted and Denied are computed
        /// independently and may both be true.
        /// </summary>
        public class PrintablePermission
        {
            public string PermissionName;
            public bool Granted;
            public bool Denied;

            public PrintablePermission(string name, bool granted, bool denied)
            {
                this.PermissionName = name;
                this.Granted = granted;
                this.Denied = denied;
            }
        }

        /// <summary>
        /// Filled only by the static constructor. Its order decides the order of every name list
        /// and printable list.
        /// </summary>
        static PermissionName[] mPermissionNames;
    }
}
