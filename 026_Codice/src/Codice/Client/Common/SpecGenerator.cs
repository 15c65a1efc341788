/*
 * Turns user-typed spec strings into typed spec objects, mostly by handing each kind to its own
 * generator along with the stored default repository spec and a default server. GenRevSpec parses
 * revision specs and picks a revid, itemid, serverpath or path-based form. A path-based form takes
 * its repository from an explicit rep part, then from the workspace that holds the path, then from
 * the default. GetObjectSpec tries the kinds in a fixed order and falls back to an unprefixed
 * revision. GetSpecFromObjectInfo goes the other way, building spec text from object info and
 * asking the server for repository names and item paths.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Interfaces;

using Codice.Client.Common.Specs;
using Codice.Client.Common.Specs.Generators;

namespace Codice.Client.Common
{
    public class SpecGenerator
    {
        /// <summary>
        /// When true, revision paths get their symlinks resolved and a path without an explicit
        /// repository is looked up in the workspace tree. When false, a path-only spec falls back
        /// to mDefaultRepSpec.
        /// </summary>
        public bool SolveWorkspaceAndRepository = true;

        public SpecGenerator() { }

        /// <summary>
        /// A null argument leaves no default repository, so GetDefaultServer falls back to the
        /// configured workspace server.
        /// </summary>
        public SpecGenerator(RepositorySpec defaultRepSpec)
        {
            mDefaultRepSpec = defaultRepSpec == null ? null : defaultRepSpec;
        }

        public SpecGenerator(RepositoryInfo defaultRep)
        {
            mDefaultRepSpec = defaultRep == null ? null : defaultRep.GetRepSpec();
        }

        /// <summary>
        /// Returns null for a null spec, for a missing prefix when bForcePreffix is set, and for
        /// text RevSpecParser rejects. Without forcing, a spec such as "/src/a.c" is first turned
        /// into "rev:/src/a.c".
        /// </summary>
        public BaseRevSpec GenRevSpec(bool bForcePreffix, String spec)
        {
            if (spec == null)
                return null;

            String new_spec = spec;
            if (!SpecPreffixChecker.Check(bForcePreffix, SpecPreffix.REV, ref new_spec))
                return null;

            string revisionSpec = string.Empty;
            string csSpec = string.Empty;
            string branchSpec = string.Empty;
            string labelSpec = string.Empty;
            string repSpec = string.Empty;

            if (!RevSpecParser.TryParse(
                new_spec, ref revisionSpec, ref branchSpec, ref labelSpec, ref csSpec, ref repSpec))
            {
                return null;
            }

            // The three special forms are tested on the revision part, in this order, before any
            // path-based handling.
            if (revisionSpec.StartsWith(SpecPreffix.REVID))
            {
                return RevIdUserRevSpecGenerator.Gen(
                    revisionSpec, repSpec,
                    mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
            }

            if (revisionSpec.StartsWith(SpecPreffix.ITEMID))
            {
                return RevItemIdSpecGenerator.Gen(
                    revisionSpec, branchSpec, labelSpec, csSpec, repSpec,
                    mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
            }

            if (revisionSpec.StartsWith(SpecPreffix.SERVERPATH))
            {
                return RevServerPathSpecGenerator.Gen(
                    revisionSpec, branchSpec, labelSpec, csSpec, repSpec,
                    mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
            }

            // With no branch, label or changeset part, only the path is kept, and any parsed rep
            // part is not passed on.
            if (!HasEspecificRevisionInfo.Check(
                    branchSpec, labelSpec, csSpec))
                return GenPathOnlyRevSpec(revisionSpec);

            return GenPathRevSpec(
                revisionSpec, branchSpec, labelSpec, csSpec, repSpec);
        }

        /// <summary>
        /// The repository is looked up from the raw body rather than from the symlink-resolved
        /// path; GetRepositoryFromPath resolves symlinks itself.
        /// </summary>
        PathOnlyUserRevSpec GenPathOnlyRevSpec(string body)
        {
            var result = new PathOnlyUserRevSpec();

            result.path = body;
            if (SolveWorkspaceAndRepository)
            {
                result.path = Platform.GetSymLinkPath(result.path);
            }

            result.repSpec = CalculateRepSpecFromStringAndPath(null, body);

            return result;
        }

        /// <summary>
        /// An explicit repository string takes precedence over the workspace found at the path.
        /// </summary>
        PathUserRevSpec GenPathRevSpec(
            string body, string brName, string lbName, string csNumber, string repSpec)
        {
            PathUserRevSpec result = new PathUserRevSpec();
            result.path = body;
            result.brName = brName;
            result.lbName = lbName;
            result.csNumber = csNumber;

            result.repSpec = CalculateRepSpecFromStringAndPath(repSpec, body);

            if (SolveWorkspaceAndRepository)
            {
                result.path = Platform.GetSymLinkPath(result.path);
            }

            return result;
        }
        /// <summary>
        /// Precedence is a non-empty repSpec string, then the workspace owning a non-empty path
        /// when resolving is enabled, then mDefaultRepSpec, which may itself be null.
        /// </summary>
        RepositorySpec CalculateRepSpecFromStringAndPath(String repSpec, String path)
        {
            if(repSpec != null && repSpec != string.Empty)
            {
                return GenRepositorySpec(false, repSpec);
            }

            if(path != null && path != string.Empty && SolveWorkspaceAndRepository)
            {
                RepositoryInfo repInfo = GetRepositoryFromPath(Platform.GetPath(path));
                // A path outside any known workspace yields null instead of falling back to the
                // default repository.
                if(repInfo == null)
                    return null;
                return repInfo.GetRepSpec();
            }

            return mDefaultRepSpec;
        }

        public BranchSpec GenBranchSpec(bool bForcePreffix, String spec)
        {
            return BranchSpecGenerator.Gen(bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        public AttributeSpec GenAttributeSpec(bool bForcePreffix, String spec)
        {
            return AttributeSpecGenerator.Gen(bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        public MarkerSpec GenMarkerSpec(bool bForcePreffix, String spec)
        {
            return MarkerSpecGenerator.Gen(bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        public LinkEntitySpec GenLinkEntitySpec(bool bForcePreffix, String spec)
        {
            return LinkEntitySpecGenerator.Gen(bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        public UserLinkSpec GenLinkSpec(bool bForcePreffix, String spec)
        {
            // GetRepObjectSpec is passed as a method group alongside the defaults.
            return LinkSpecGenerator.Gen(
                bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec),
                GetRepObjectSpec);
        }

        /// <summary>
        /// Each generator is tried with its prefix forced, and the first non-null result wins. The
        /// order therefore decides which kind a string becomes when more than one generator would
        /// accept it.
        /// </summary>
        public ObjectSpec GetObjectSpec(String spec)
        {
            ObjectSpec res = GenBranchSpec(true, spec);
            if (res != null)
                return res;

            res = GenMarkerSpec(true, spec);
            if (res != null)
                return res;

            res = GenAttributeSpec(true, spec);
            if (res != null)
                return res;

            res = GenRepositoryServerSpec(true, spec);
            if (res != null)
                return res;

            res = GenItemSpec(true, spec);
            if (res != null)
                return res;

            res = GenChangesetSpec(true, spec);
            if (res != null)
                return res;

            res = GenRepositorySpec(true, spec);
            if (res != null)
                return res;

            res = GenWorkspaceSpec(spec);
            if (res != null)
                return res;

            res = GenTriggerSpec(spec);
            if (res != null)
                return res;

            res = GenPathSpec(spec);
            if (res != null)
                return res;

            // Only text carrying none of these prefixes is retried as a revision, with "rev:"
            // added. For example, "/src/a.c" is retried as "rev:/src/a.c".
            bool bHasPreffix = spec.StartsWith(SpecPreffix.BRANCH) || spec.StartsWith(SpecPreffix.MARKER) || spec.StartsWith(SpecPreffix.REP) ||
                                spec.StartsWith(SpecPreffix.ITEM) || spec.StartsWith(SpecPreffix.REPSERVER) || spec.StartsWith(SpecPreffix.WKSERVER) ||
                                spec.StartsWith(SpecPreffix.WK) || spec.StartsWith(SpecPreffix.TRIGGER) || spec.StartsWith(SpecPreffix.SHELVE) || spec.StartsWith(SpecPreffix.PATH);

            if (!bHasPreffix)
            {
                res = GenRevSpec(false, spec);
                if (res != null)
                    return res;
            }

            // Null means no kind accepted the spec.
            return null;
        }

        public ChangesetSpec GenChangesetSpec(bool bForcePreffix, String spec)
        {
            return ChangesetSpecGenerator.Gen(
                bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        public ShelveSpec GenShelveSpec(bool bForcePreffix, String spec)
        {
            return ShelveSpecGenerator.Gen(
                bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        public RepositoryServerSpec GenRepositoryServerSpec(bool bForcePreffix, String spec)
        {
            return RepositoryServerSpecGenerator.Gen(bForcePreffix, spec);
        }

        public SecuredPathSpec GenPathSpec(String spec)
        {
            return SecuredPathSpecGenerator.Gen(
                spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        public WorkspaceSpec GenWorkspaceSpec(String spec)
        {
            return WorkspaceSpecGenerator.Gen(spec);
        }

        /// <summary>
        /// Triggers get the configured workspace server, not the server of the default repository.
        /// </summary>
        public TriggerSpec GenTriggerSpec(String spec)
        {
            return TriggerSpecGenerator.Gen(
                spec, ClientConfig.Get().GetWorkspaceServer());
        }

        /// <summary>
        /// Only the default server is passed here, not the default repository.
        /// </summary>
        public RepositorySpec GenRepositorySpec(bool bForcePreffix, String spec)
        {
            return RepositorySpecGenerator.Gen(
                bForcePreffix, spec, GetDefaultServer(mDefaultRepSpec));
        }

        public ItemSpec GenItemSpec(bool bForcePreffix, String spec)
        {
            return ItemSpecGenerator.Gen(
                bForcePreffix, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));
        }

        /// <summary>
        /// Dispatches purely on the leading prefix, always with the prefix forced. Null, empty or
        /// unrecognized text returns null.
        /// </summary>
        public RepObjectSpec GetRepObjectSpec(String spec)
        {
            if (String.IsNullOrEmpty(spec))
                return null;

            if (spec.StartsWith(SpecPreffix.BRANCH)) return BranchSpecGenerator.Gen(
                    true, spec, mDefaultRepSpec, GetDefaultServer(mDefaultRepSpec));

            if (spec.StartsWith(SpecPreffix.CHANGESET))
                return GenChangesetSpec(true, spec);

            if (spec.StartsWith(SpecPreffix.MARKER))
                return GenMarkerSpec(true, spec);

            if (spec.StartsWith(SpecPreffix.REV))
                return GenRevSpec(true, spec);

            if (spec.StartsWith(SpecPreffix.ITEM))
                return GenItemSpec(true, spec);

            if (spec.StartsWith(SpecPreffix.SHELVE))
                return GenShelveSpec(true, spec);

            return null;
        }

        /// <summary>
        /// RepObjectSpec is tested first. The result stays empty for an unmatched type or for a
        /// repository object without a repSpec.
        /// </summary>
        public String GetServerFromSpec(ObjectSpec spec)
        {
            String result = string.Empty;

            if(spec is RepObjectSpec)
            {
                RepObjectSpec repObjectSpec = spec as RepObjectSpec;
                if (repObjectSpec.repSpec != null)
                    result = repObjectSpec.repSpec.Server;
            }
            else if (spec is RepositoryServerSpec)
            {
                result = ((RepositoryServerSpec)spec).Server;
            }
            else if (spec is RepositorySpec)
            {
                RepositorySpec repSpec = spec as RepositorySpec;
                result = repSpec.Server;
            }
            else if (spec is WorkspaceSpec)
            {
                result = ClientConfig.Get().GetWorkspaceServer();
            }
            else if (spec is TriggerSpec)
            {
                result = ((TriggerSpec)spec).Server;
            }

            return result;
        }

        /// <summary>
        /// The server argument is used for lookups and is written into most of the built strings.
        /// Repository specs use the repository's own Server, and workspace specs use the local
        /// machine name. An unmatched info type yields an empty string.
        /// </summary>
        public String GetSpecFromObjectInfo(
            ObjectInfo info,
            string server,
            WorkspaceInfo wkInfo)
        {
            if (info is RepositoryServerInfo)
            {
                RepositoryServerInfo si = (RepositoryServerInfo)info;
                return SpecPreffix.REPSERVER + si.ServerName;
            }

            if (info is RepositoryInfo)
            {
                RepositoryInfo ri = (RepositoryInfo)info;
                // A repository "code" on "srv:8087" gives "rep:code@repserver:srv:8087".
                return SpecPreffix.REP + ri.Name + "@" + SpecPreffix.REPSERVER + ri.Server;
            }

            if (info is WorkspaceInfo)
            {
                WorkspaceInfo wi = (WorkspaceInfo)info;
                String workspaceStr = wi.Name;
                String server2 = Codice.Utils.CmEnvironment.MachineName;
                return String.Format("{0}{1}@{2}{3}", SpecPreffix.WK, workspaceStr,
                        SpecPreffix.WKSERVER, server2);
            }

            if (info is BranchInfo)
            {
                BranchInfo bi = (BranchInfo)info;
                string repName = GetRepName(server, bi.RepId);
                // A branch "/main" in "code" on "srv:8087" gives
                // "br:/main@rep:code@repserver:srv:8087".
                return String.Format(GetRepObjectFormatString(SpecPreffix.BRANCH), bi.Name, repName, server);
            }

            if (info is ChangesetInfo)
            {
                ChangesetInfo csi = (ChangesetInfo)info;
                string repName = GetRepName(server, csi.RepId);
                return String.Format(GetRepObjectFormatString(SpecPreffix.CHANGESET), csi.ChangesetId, repName, server);
            }

            if (info is LinkInfo)
            {
                LinkInfo li = (LinkInfo)info;

                string repName = GetRepName(server, li.RepId);
                return String.Format(
                    GetRepObjectFormatString(SpecPreffix.LINK), li.Name, repName, server);
            }

            if (info is MarkerInfo)
            {
                MarkerInfo mi = (MarkerInfo)info;
                string repName = GetRepName(server, mi.RepId);
                return String.Format(GetRepObjectFormatString(SpecPreffix.MARKER), mi.Name, repName, server);
            }

            if (info is RevisionInfo)
            {
                RevisionInfo ri = (RevisionInfo)info;
                IRepositoryHandler repHandler = CmConnection.Get().GetRepositoryHandler(server);
                RepositoryInfo rInfo = repHandler.GetRepositoryInfo(ri.RepId);
                // The server is set on the fetched info before GetPathForItem uses it to find the
                // workspace mount.
                rInfo.SetExplicitServer(server);
                string path = GetPathForItem(rInfo, wkInfo, ri.ItemId);
                // The path may be "NOT LOADED" when the item is not in the workspace tree. An
                // example result is "rev:/a.c#cs:12@rep:code@repserver:srv:8087".
                return SpecPreffix.REV + path + "#" + SpecPreffix.CHANGESET + ri.Changeset + "@rep:" + rInfo.Name + "@" + SpecPreffix.REPSERVER + server;
            }

            if (info is ItemInfo)
            {
                ItemInfo ii = (ItemInfo)info;
                IRepositoryHandler repHandler = CmConnection.Get().GetRepositoryHandler(server);
                RepositoryInfo rInfo = repHandler.GetRepositoryInfo(ii.RepId);
                rInfo.SetExplicitServer(server);
                string path = GetPathForItem(rInfo, wkInfo, ii.Id);
                return String.Format(GetRepObjectFormatString(SpecPreffix.ITEM), path, rInfo.Name, server);
            }

            if (info is SecuredPathInfo)
            {
                SecuredPathInfo si = info as SecuredPathInfo;
                string repName = GetRepName(server, si.RepId);

                // "#" plus the tag is appended only when a tag is present.
                string tag = string.IsNullOrEmpty(si.Tag) ? string.Empty : "#" + si.Tag;
                return String.Format(
                    GetRepObjectFormatString(SpecPreffix.PATH),
                    si.Path + tag,
                    repName,
                    server);
            }

            return String.Empty;
        }

        /// <summary>
        /// Always throws; it never returns normally.
        /// </summary>
        public void ExceptIncorrectSpec(String spec)
        {
            throw new CmClientException("INCORRECTSPEC", spec);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public String GetIncorrectSpecError(String spec)
        {
            // The spec is the only argument given to the localized template.
            return String.Format(ClientCommonLocalization.GetString(
                ClientCommonLocalization.Name.Incorrectspec),
                spec);
        }

        /// <summary>
        /// Placeholder {0} takes the object name, {1} the repository name and {2} the server.
        /// </summary>
        String GetRepObjectFormatString(String preffix)
        {
            return preffix + "{0}@" + SpecPreffix.REP + "{1}@" +
                SpecPreffix.REPSERVER + "{2}";
        }

        /// <summary>
        /// Each call queries the server for the repository info and uses its Name directly.
        /// </summary>
        String GetRepName(string server, RepId repId)
        {
            IRepositoryHandler repHandler = CmConnection.Get().GetRepositoryHandler(server);
            return repHandler.GetRepositoryInfo(repId).Name;
        }

        /// <summary>
        /// Finds the workspace mount for the repository and returns the name of the tree node for
        /// the item. Both a missing node and any exception yield the "NOT LOADED" marker.
        /// </summary>
        string GetPathForItem(RepositoryInfo repInfo, WorkspaceInfo wkInfo, long itemId)
        {
            try
            {
                Codice.Client.Commands.IWorkspaceTreeHandler wkTreeHandler =
                    CmConnection.Get().GetWorkspaceTreeHandler();

                Codice.Client.Commands.MountPointWithPath mount =
                    wkTreeHandler.GetMountPointFromRep(wkInfo, repInfo);

                Codice.Client.Commands.WkTree.WorkspaceTreeNode node =
                    wkTreeHandler.GetWorkspaceContentForItem(wkInfo, mount, itemId);

                if (node != null)
                    return node.Name;

                return "NOT LOADED";
            }
            catch // Just in case
            {
                return "NOT LOADED";
            }
        }

        /// <summary>
        /// Returns null for a null path or when no workspace tree handler is available.
        /// </summary>
        private RepositoryInfo GetRepositoryFromPath(String path)
        {
            if (path == null)
                return null;

            Codice.Client.Commands.IWorkspaceTreeHandler wkTreeHandler =
               CmConnection.Get().GetWorkspaceTreeHandler();

            if (wkTreeHandler == null)
                return null;

            return wkTreeHandler.GetRepositoryFromPath(Platform.GetSymLinkPath(path));
        }

        /// <summary>
        /// Uses the default repository's server when one exists, otherwise the configured workspace
        /// server.
        /// </summary>
        static string GetDefaultServer(RepositorySpec defaultRepSpec)
        {
            if (defaultRepSpec != null)
                return defaultRepSpec.Server;

            return ClientConfig.Get().GetWorkspaceServer();
        }

        /// <summary>
        /// Set only by the constructors, and null after the parameterless one. Every generator call
        /// above reads it.
        /// </summary>
        RepositorySpec mDefaultRepSpec = null;
    }

    /// <summary>
    /// Prefix constants used both to recognize spec kinds and to build spec strings.
    /// </summary>
    public class SpecPreffix
    {
        public SpecPreffix() { }
        public const String BRANCH = "br:";
        public const String CHANGESET = "cs:";
        public const String ITEM = "item:";
        public const String ITEMID = "itemid:";
        public const String LINK = "lnk:";
        public const String MARKER = "lb:";
        public const String PATH = "path:";
        public const String REP = "rep:";
        public const String REPSERVER = "repserver:";
        public const String REV = "rev:";
        public const String REVID = "revid:";
        public const String SERVER = "server:";
        public const String SERVERPATH = "serverpath:";
        public const String SHELVE = "sh:";
        public const String TRIGGER = "trg:";
        public const String WK = "wk:";
        public const String WKSERVER = "wkserver:";
        public const String ATTRIBUTE = "att:";
    }
}
