/*
 * Lets a single xlink-expansion routine walk any node type T. Through it the routine reads a
 * node's children, spots xlink nodes and their xlink, updates an xlink root's revision, attaches
 * children, and fetches the content an xlink targets at a changeset.
 */
using System.Collections;

using Codice.Client.Commands.Mount;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Trees;

namespace Codice.CM.WorkspaceServer.Tree.GameUI.HeadTree
{
    /// <summary>
    /// What XlinksExpander needs from a kind of tree node to expand its xlinks.
    /// </summary>
    interface INodeAdapter<T>
    {
        bool HasChildren(T node);
        IEnumerable GetChildren(T node);
        bool IsXlinkNode(T node);
        ClientXlink GetXlink(T node);
        RevisionInfo GetRevision(T node);
        void UpdateXlinkRootRevision(T node, RevisionInfo revInfo);
        void AddChild(T node, T child);
        MountTreeContent<T> GetTargetContent(
            WorkspaceInfo wkInfo, T xlinkNode, MountPointId mountId,
            RepositoryInfo repInfo, long csetId, string rootCmPath);
    }
}
