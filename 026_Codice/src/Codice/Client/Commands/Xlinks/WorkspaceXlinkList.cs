/*
 * Indexes workspace xlinks two ways at once, by path and by mount point id, so callers can look
 * one up by either key. Both lookups return null when nothing matches.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.Xlinks
{
    public class WorkspaceXlinkList
    {
        /// <summary>
        /// Indexer assignment replaces any earlier entry with the same key, and each map does so
        /// independently.
        /// </summary>
        public void Add(WorkspaceXlink xlink)
        {
            mListByPath[xlink.Path] = xlink;
            mListById[xlink.MountId] = xlink;
        }

        public WorkspaceXlink GetByPath(string cmpath)
        {
            WorkspaceXlink result;

            if (mListByPath.TryGetValue(cmpath, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Matching relies on MountPointId's equality and hash code.
        /// </summary>
        public WorkspaceXlink GetById(MountPointId mountId)
        {
            WorkspaceXlink result;

            if (mListById.TryGetValue(mountId, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Emptiness and the list below consider only the by-path map.
        /// </summary>
        public bool IsEmpty()
        {
            return mListByPath.Count == 0;
        }

        /// <summary>
        /// Returns a new list, so changing it does not affect this collection. Dictionary
        /// enumeration gives no guaranteed order.
        /// </summary>
        public List<WorkspaceXlink> GetXLinksList()
        {
            return new List<WorkspaceXlink>(
                mListByPath.Values);
        }

        Dictionary<string, WorkspaceXlink> mListByPath =
            new Dictionary<string, WorkspaceXlink>();

        Dictionary<MountPointId, WorkspaceXlink> mListById =
            new Dictionary<MountPointId, WorkspaceXlink>();
    }
}
