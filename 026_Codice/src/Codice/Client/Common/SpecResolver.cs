/*
 * Resolves object specs into info objects by checking the spec's runtime type and querying the
 * matching handler that CmConnection gives for the spec's repository server. Repository-scoped
 * specs get their RepositoryInfo through GetRepInfo. When a spec names no repository, GetRepInfo
 * falls back to a default held by the instance; the constructor or GetRepObjectIdFromSpec sets
 * that default, and it stays for later calls. Revisions are resolved one by one, or in a single
 * batched request when every spec is a revision id. RawMode skips server lookups for revision ids,
 * and the static mbOnTest flag makes GetObjectInfoFromSpec return null on every instance.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Common
{
  public class SpecResolver : IRepositorySpecResolver,IObjectSpecResolver
  {
    /// <summary>
    /// When true, revision-id specs get synthetic revision info instead of a server query, and the
    /// batched revision request is never used.
    /// </summary>
    private bool mbRawMode = false;
    public bool RawMode
    {
      get { return mbRawMode; }
      set { mbRawMode = value; }
    }

    public SpecResolver()
    {
    }

    public SpecResolver(RepositoryInfo defaultRepInfo)
    {
      mDefaultRepInfo = defaultRepInfo;
    }

    /// <summary>
    /// Returns -1 for a null or unresolved spec and the id when the spec resolves to a
    /// RepObjectInfo; any other kind of info throws INCORRECTSPEC.
    /// </summary>
    public long GetObjectIdFromSpec( ObjectSpec spec )
    {
      if ( spec == null )
        return -1;

      ObjectInfo oinfo = GetObjectInfoFromSpec( spec );

      if ( oinfo == null )
        return -1;

      if ( oinfo is RepObjectInfo )
        return ( (RepObjectInfo) oinfo ).Id;

      throw new CmClientException("INCORRECTSPEC",new object[]{ string.Empty });
    }

    public long GetRepObjectIdFromSpec( RepObjectSpec spec, RepositoryInfo defaultRepInfo )
    {
      // Overwrites the instance's default repository, so the new default also applies to every
      // later call that resolves a spec without its own repository.
      mDefaultRepInfo = defaultRepInfo;

      return GetObjectIdFromSpec( spec );
    }

    /// <summary>
    /// The first type check that matches wins, so the order of the checks decides which resolver a
    /// spec reaches when it belongs to several of these types. Link and user-link specs throw
    /// INCORRECTSPEC. An unrecognized RepObjectSpec type returns null, while any other unrecognized
    /// spec throws.
    /// </summary>
    public ObjectInfo GetObjectInfoFromSpec( ObjectSpec spec )
    {
      if ( spec == null || mbOnTest )
        return null;

      if ( spec is RepObjectSpec )
      {
        ObjectInfo oinfo;

        if ( spec is SecuredPathSpec )
        {
          SecuredPathSpec pspec = spec as SecuredPathSpec;

          oinfo = ResolvePathSpec( pspec );
        }
        else if ( spec is BaseRevSpec )
        {
          BaseRevSpec vspec = spec as BaseRevSpec;

          oinfo = ResolveRevSpec( vspec );
        }
        else if ( spec is ItemSpec )
        {
          ItemSpec ispec = spec as ItemSpec;

          oinfo = ResolveItemSpec( ispec );
        }
        else if ( spec is ChangesetSpec )
        {
          ChangesetSpec cspec = spec as ChangesetSpec;

          oinfo = ResolveChangesetSpec( cspec );
        }
        else if ( spec is LinkEntitySpec )
        {
          LinkEntitySpec linkspec = spec as LinkEntitySpec;

          oinfo = ResolveLinkEntitySpec( linkspec );
        }
        else if ( spec is LinkSpec )
        {
          LinkSpec linkspec = spec as LinkSpec;

          oinfo = ResolveLinkSpec( linkspec );
        }
        else if ( spec is UserLinkSpec )
        {
          UserLinkSpec linkspec = spec as UserLinkSpec;

          oinfo = ResolveUserLinkSpec( linkspec );
        }
        else if ( spec is AttributeSpec )
        {
          AttributeSpec attrspec = spec as AttributeSpec;

          oinfo = ResolveAttributeSpec( attrspec );
        }
        else if ( spec is BranchSpec )
        {
          BranchSpec brspec = spec as BranchSpec;

          oinfo = ResolveBranchSpec( brspec );
        }
        else if ( spec is MarkerSpec )
        {
          MarkerSpec mrkspec = spec as MarkerSpec;

          oinfo = ResolveMarkerSpec( mrkspec );
        }
        else if ( spec is ShelveSpec )
        {
          oinfo = ResolveShelveSpec( (ShelveSpec) spec );
        }
        else return null;

        // Resolution already used the default through GetRepInfo; this step also writes the
        // default's server and name into the caller's spec object, which changes that object.
        if ( ( spec as RepObjectSpec ).repSpec == null && mDefaultRepInfo != null )
          FillRepSpec( spec as RepObjectSpec, mDefaultRepInfo );

        return oinfo;
      }

      if ( spec is RepositoryServerSpec )
      {
        RepositoryServerSpec serectything = spec as RepositoryServerSpec;

        return ResolveResositoryServerSpec( serectything );
      }

      if ( spec is RepositorySpec )
      {
        RepositorySpec repspec = spec as RepositorySpec;

        return ResolveRepositorySpec( repspec );
      }

      if ( spec is WorkspaceSpec )
      {
        WorkspaceSpec wkspec = spec as WorkspaceSpec;

        return ResolveWokspaceSpec( wkspec );
      }

      if ( spec is TriggerSpec )
      {
        TriggerSpec trgspec = spec as TriggerSpec;

        return ResolveTriggerSpec( trgspec );
      }

      throw new CmClientException("INCORRECTSPEC",new object[]{ string.Empty });
    }

    public BranchInfo ResolveBranchSpec( BranchSpec spec )
    {
      // A null repository spec resolves against the default repository; if no repository results,
      // the branch resolves to null.
      RepositoryInfo repInfo = GetRepInfo( spec.repSpec );

      if ( repInfo == null )
        return null;

      IBranchHandler brHere = CmConnection.Get().GetBranchHandler( repInfo.Server );

      BranchInfo brInfo = brHere.GetBranchInfoByName( repInfo.Id,
        spec.brName );

      if ( brInfo == null )
        return null;

      return brInfo;
    }

    public ChangesetInfo ResolveChangesetSpec( ChangesetSpec spec )
    {
      RepositoryInfo repInfo = GetRepInfo( spec.repSpec );

      if ( repInfo == null )
        return null;

      IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
        repInfo.Server );

      // A GUID changeset spec is looked up by its GUID; any other changeset spec is looked up by
      // its number.
      if ( spec is GuidChangesetSpec )
      {
        return itemHandler.GetChangesetInfo( repInfo.Id,
          ( (GuidChangesetSpec) spec ).csGuid );
      }
      else
      {
        return itemHandler.GetChangesetInfo( repInfo.Id,
          spec.csNumber );
      }
    }

    public ChangesetInfo ResolveShelveSpec( ShelveSpec spec )
    {
      RepositoryInfo repInfo = GetRepInfo( spec.repSpec );

      if ( repInfo == null )
        return null;

      IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
        repInfo.Server );

      // Shelves are fetched through the changeset lookup with the shelve number negated, so shelve
      // 3 is requested as changeset -3.
      return itemHandler.GetChangesetInfo( repInfo.Id,
        -spec.shNumber );
    }

    public MarkerInfo ResolveMarkerSpec( MarkerSpec spec )
    {
      RepositoryInfo repInfo = GetRepInfo( spec.repSpec );

      if ( repInfo == null )
        return null;

      IMarkerHandler markerHere = CmConnection.Get().GetMarkerHandler(
        repInfo.Server );

      MarkerInfo markerInfo = markerHere.GetMarkerInfoByName( repInfo.Id,
        spec.markerName );

      if ( markerInfo == null )
        return null;

      return markerInfo;
    }

    /// <summary>
    /// Takes one batched server call when CanUseGroupRequest allows it; otherwise each spec is
    /// resolved separately.
    /// </summary>
    public IEnumerable<RevisionInfo> GetRevisionInfosFromSpec(
      RepositorySpec repSpec, List<BaseRevSpec> revSpecs)
    {
      if (CanUseGroupRequest(revSpecs))
        return ResolveGroupRevisionInfos(repSpec, revSpecs);

      return ResolveMixedRevisionInfos(revSpecs);
    }

    /// <summary>
    /// True only outside RawMode and only when every spec is a revision-id spec; an empty list also
    /// passes, because the loop never runs.
    /// </summary>
    bool CanUseGroupRequest(List<BaseRevSpec> revSpecs)
    {
      if (RawMode)
        return false;

      foreach (BaseRevSpec spec in revSpecs)
      {
        if (!(spec is RevIdUserRevSpec))
          return false;
      }

      return true;
    }

    /// <summary>
    /// All ids go to the repository named by repSpec, not to each spec's own repository, and the
    /// result is copied from revInfos.Data as the server returns it.
    /// </summary>
    IEnumerable<RevisionInfo> ResolveGroupRevisionInfos(
      RepositorySpec repSpec, List<BaseRevSpec> revSpecs)
    {
      RepositoryInfo repInfo = GetRepInfo(repSpec);
      IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
        repInfo.Server);

      List<long> revIds = new List<long>(revSpecs.Count);

      foreach (BaseRevSpec spec in revSpecs)
        revIds.Add(((RevIdUserRevSpec)spec).RevisionId);

      RevisionInfoArray revInfos = itemHandler.GetRevisionsInfo(
        repInfo.Id, revIds);

      List<RevisionInfo> result = new List<RevisionInfo>(revSpecs.Count);

      foreach (RevisionInfo revInfo in revInfos.Data)
        result.Add(revInfo);

      return result;
    }

    /// <summary>
    /// Resolves each spec on its own; a spec that cannot be resolved adds a null entry, so the
    /// result keeps one item per input spec, in input order.
    /// </summary>
    IEnumerable<RevisionInfo> ResolveMixedRevisionInfos(
      List<BaseRevSpec> revSpecs)
    {
      List<RevisionInfo> result = new List<RevisionInfo>();

      foreach (BaseRevSpec spec in revSpecs)
        result.Add(ResolveRevSpec(spec));

      return result;
    }

    /// <summary>
    /// The first matching type wins; a spec of none of these types yields null.
    /// </summary>
    RevisionInfo ResolveRevSpec(BaseRevSpec spec)
    {
      if (spec is PathOnlyUserRevSpec)
      {
        return GetRevisionInfoFromPathOnlySpec(spec as PathOnlyUserRevSpec);
      }
      else if (spec is RevIdUserRevSpec)
      {
        return GetRevisionInfoFromRevIdSpec(spec as RevIdUserRevSpec);
      }
      else if (spec is PathUserRevSpec)
      {
        return GetRevisionInfoFromPathRevSpec(spec as PathUserRevSpec);
      }
      else if (spec is RevSpec)
      {
        return GetRevisionInfoFromRevSpec(spec as RevSpec);
      }

      return null;
    }

    RevisionInfo GetRevisionInfoFromRevSpec(RevSpec spec)
    {
      if (spec == null)
        return null;

      RepositoryInfo repInfo = GetRepInfo(spec.repSpec);

      if (repInfo == null)
        return null;

      IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
        repInfo.Server);

      return itemHandler.ResolveRevSpec(repInfo.Id, spec);
    }

    /// <summary>
    /// Maps the local path to its workspace, then to a cm path relative to its mount point. It then
    /// resolves a RevSpec built from that path plus the spec's branch, label, changeset and
    /// repository. It returns null for an empty path or a path outside any workspace.
    /// </summary>
    RevisionInfo GetRevisionInfoFromPathRevSpec(PathUserRevSpec spec)
    {
      if (spec == null || string.IsNullOrEmpty(spec.path))
        return null;

      string path = Platform.GetPath(spec.path);

      IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();

      WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath(path);

      if (wkInfo == null)
        return null;

      string cmPath = BuildMountPointRelativeCmPath(path, wkInfo);

      if (string.IsNullOrEmpty(cmPath))
        return null;

      RevSpec revSpec = new RevSpec();
      revSpec.cmPath = cmPath;
      revSpec.brName = spec.brName;
      revSpec.lbName = spec.lbName;
      // Empty changeset text becomes -1; otherwise the text must parse as a long, so "42" gives 42
      // and non-numeric text makes long.Parse throw.
      revSpec.changesetNumber =
        string.IsNullOrEmpty(spec.csNumber) ? -1 : long.Parse(spec.csNumber);
      revSpec.repSpec = spec.repSpec;

      return GetRevisionInfoFromRevSpec(revSpec);
    }

    /// <summary>
    /// Converts the client path to a cm path under the workspace root, then asks the workspace tree
    /// handler for that path relative to its mount point.
    /// </summary>
    static string BuildMountPointRelativeCmPath(
      string path, WorkspaceInfo wkInfo)
    {
      if (string.IsNullOrEmpty(path))
        return null;

      string cmPath = WorkspacePath.ClientToCM(path, wkInfo.ClientPath);

      IWorkspaceTreeHandler wkTreeHandler =
        CmConnection.Get().GetWorkspaceTreeHandler();

      return wkTreeHandler.GetMountPointRelativeOriginalCmPath(
        wkInfo, cmPath);
    }

    RevisionInfo GetRevisionInfoFromRevIdSpec(RevIdUserRevSpec spec)
    {
      if (spec == null)
        return null;

      // In RawMode the id is wrapped in synthetic revision info, with no repository lookup and no
      // server call.
      if (RawMode)
      {
        return GetRawRevisionInfo(spec.RevisionId);
      }

      RepositoryInfo repInfo = GetRepInfo(spec.repSpec);

      if (repInfo == null)
        return null;

      IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
        repInfo.Server);

      return itemHandler.GetRevisionInfo(repInfo.Id, spec.RevisionId);
    }

    /// <summary>
    /// Returns the revision currently loaded in the workspace tree at the given local path, or null
    /// when the path has no workspace or no tree node.
    /// </summary>
    RevisionInfo GetRevisionInfoFromPathOnlySpec(PathOnlyUserRevSpec spec)
    {
      if (spec == null)
        return null;

      if (spec.path == null)
        return null;

      string path = Platform.GetPath( spec.path );

      IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();

      WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath( path );

      if ( wkInfo == null )
        return null;

      IWorkspaceTreeHandler wkTreeHandler =
        CmConnection.Get().GetWorkspaceTreeHandler();

      WorkspaceTreeNode wkNode = wkTreeHandler.GetWorkspaceTree(
        wkInfo, path, false );

      if ( wkNode == null )
        return null;

      return wkNode.RevInfo;
    }

    /// <summary>
    /// Only the id comes from the caller; the type is always text file and the size is always -1.
    /// </summary>
    RevisionInfo GetRawRevisionInfo(long revId)
    {
      return new RevisionInfo()
      {
        Id = revId,
        Type = EnumRevisionType.enTextFile,
        Size = -1
      };
    }

    /// <summary>
    /// Does nothing when the spec already names a repository, so an explicit repository is never
    /// replaced.
    /// </summary>
    void FillRepSpec( RepObjectSpec spec, RepositoryInfo repInfo )
    {
      if ( spec.repSpec != null )
        return;

      spec.repSpec = new RepositorySpec();

      spec.repSpec.Server = repInfo.Server;
      spec.repSpec.Name = repInfo.Name;
    }

    /// <summary>
    /// An item id of -1 means the item is given by path. Its id then comes from the revision found
    /// at that path, and the repository found there is used instead of the spec's.
    /// </summary>
    ObjectInfo ResolveItemSpec( ItemSpec spec )
    {
      RepositoryInfo repInfo = null;
      long itemId = spec.itemId;

      if (itemId == -1)
      {
        string itemPath = Platform.GetPath( spec.path );
        RevisionInfo revInfo;

        if ( !CalculateFullRevInfoFromPath( itemPath, out repInfo, out revInfo ) )
          return null;

        itemId = revInfo.ItemId;
      }

      // With an explicit id, or when the path lookup gave no repository, the spec's repository or
      // the default is used.
      if ( repInfo == null )
        repInfo = GetRepInfo( spec.repSpec );

      IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
        repInfo.Server );

      ItemInfo itemInfo = itemHandler.GetItemInfo( repInfo.Id, itemId );

      if ( itemInfo == null )
        return null;

      return itemInfo;
    }

    /// <summary>
    /// Looks first for the workspace tree node at the path and takes its repository and revision.
    /// If there is no node, it falls back to the selector revision for the path and the repository
    /// that owns the path. Returns false only when neither lookup finds a revision.
    /// </summary>
    bool CalculateFullRevInfoFromPath( string path, out RepositoryInfo repInfo, out RevisionInfo revInfo )
    {
      repInfo = null;
      revInfo = null;

      IWorkspaceTreeHandler wktreeHand = CmConnection.Get().GetWorkspaceTreeHandler();

      WorkspaceTreeNode wkTreeNode = wktreeHand.WkGetWorkspaceTreeNode( path );

      if ( wkTreeNode != null )
      {
        repInfo = GetRepInfo( wkTreeNode.RepSpec );
        revInfo = wkTreeNode.RevInfo;

        return true;
      }

      ISelectorHandler selHand = CmConnection.Get().GetSelectorHandler();

      revInfo = selHand.WkGetSelectorRevisionInfo( path );

      if ( revInfo == null )
        return false;

      repInfo = wktreeHand.GetRepositoryFromPath( path );

      return true;
    }

    ObjectInfo ResolveLinkEntitySpec( LinkEntitySpec spec )
    {
      RepositoryInfo repInfo = GetRepInfo( spec.repSpec );

      if ( repInfo == null )
        return null;

      ILinkHandler lhere = CmConnection.Get().GetLinkHandler(
        repInfo.Server );

      LinkInfo linkInfo = lhere.GetLinkInfoByName( repInfo.Id,
        spec.lnkName );

      if ( linkInfo == null )
        return null;

      return linkInfo;
    }

    ObjectInfo ResolveLinkSpec( LinkSpec spec )
    {
      throw new CmClientException( "INCORRECTSPEC",
        new object[] { string.Empty });
    }

    ObjectInfo ResolveUserLinkSpec( UserLinkSpec spec )
    {
      throw new CmClientException( "INCORRECTSPEC",
        new object[] { string.Empty });
    }

    ObjectInfo ResolveAttributeSpec( AttributeSpec spec )
    {
      RepositoryInfo repInfo = GetRepInfo( spec.repSpec );

      if ( repInfo == null )
        return null;

      IAttributeHandler attrhere = CmConnection.Get().GetAttributeHandler(
        repInfo.Server );

      AttributeInfo attrInfo = attrhere.GetAttributeInfoByName( repInfo.Id,
        spec.Name );

      if ( attrInfo == null )
        return null;

      return attrInfo;
    }

    /// <summary>
    /// Secured paths are matched by path, tag and branch ids; more than one match throws
    /// PATH_SPEC_MULTIPLE_MATCHES, and no match gives null.
    /// </summary>
    ObjectInfo ResolvePathSpec( SecuredPathSpec spec )
    {
      RepositoryInfo repInfo = GetRepInfo( spec.repSpec );

      ISecurityHandler securityHere = CmConnection.Get().
        GetSecurityHandler( repInfo.Server );

      IList<SecuredPathInfo> list = securityHere.GetSecuredPaths( repInfo.Id,
        spec.path, spec.tag, new LongArray( spec.branches ) );

      if ( list.Count > 1 )
        throw new CmException( "PATH_SPEC_MULTIPLE_MATCHES",new object[]{ spec.path } );
    
      if ( list == null || list.Count == 0 )
        return null;

      return list[ 0 ];
    }

    ObjectInfo ResolveResositoryServerSpec( RepositoryServerSpec spec )
    {
      IRepositoryHandler repositoryHandler = CmConnection.Get().GetRepositoryHandler(
        spec.Server );

      return repositoryHandler.GetRepositoryServerInfo();
    }

    RepositoryInfo ResolveRepositorySpec( RepositorySpec spec )
    {
      return RepositorySpecResolverProvider.Get().GetRepInfo( spec );
    }

    ObjectInfo ResolveWokspaceSpec( WorkspaceSpec spec )
    {
      IWorkspaceHandler wkhere = CmConnection.Get().GetWorkspaceHandler();

      return wkhere.GetWorkspaceInfo( spec.WorkspaceName );
    }

    ObjectInfo ResolveTriggerSpec( TriggerSpec spec )
    {
      // The trigger is identified on the spec's server by its type, event type and position.
      ITriggerHandler trgHere = CmConnection.Get().GetTriggerHandler( spec.Server );

      TriggerInfo trgInfo = trgHere.GetTrigger( spec.trgInfo.Type,
        spec.trgInfo.EventType, spec.trgInfo.Position );

      if ( trgInfo == null )
        return null;

      return trgInfo;
    }

    /// <summary>
    /// A null spec yields the default repository, which may itself be null; otherwise the shared
    /// provider resolves the spec, and any exception it raises propagates.
    /// </summary>
    public RepositoryInfo GetRepInfo( RepositorySpec serverSpec )
    {
      if ( serverSpec == null )
        return mDefaultRepInfo;

      return RepositorySpecResolverProvider.Get().GetRepInfo( serverSpec );
    }

    /// <summary>
    /// With bFailOnError false, any exception from the lookup is caught and null is returned
    /// instead.
    /// </summary>
    public RepositoryInfo GetRepInfo( RepositorySpec serverSpec, bool bFailOnError )
    {
      if ( bFailOnError )
        return GetRepInfo( serverSpec );

      return TryGetRepInfo( serverSpec );
    }

    RepositoryInfo TryGetRepInfo( RepositorySpec serverSpec )
    {
      try
      {
        return GetRepInfo( serverSpec );
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Default repository for specs that name none; set by the constructor or
    /// GetRepObjectIdFromSpec, and may be null.
    /// </summary>
    RepositoryInfo mDefaultRepInfo;

    /// <summary>
    /// Static, so setting it affects every SpecResolver: GetObjectInfoFromSpec then returns null
    /// and GetObjectIdFromSpec returns -1.
    /// </summary>
    public static bool mbOnTest = false;
  }
}
