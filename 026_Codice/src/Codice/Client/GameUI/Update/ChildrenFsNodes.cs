/*
 * Serves a directory's disk entries by name, reading the listing only when the first lookup
 * arrives. Asking again for a name already served reloads the whole listing, so a repeated name
 * sees the disk as it is after earlier work. Names are tracked with the platform path comparer.
 * Clear empties both tables and drops the reader and directory path.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.GameUI.Update
{
    /// <summary>
    /// This class only reads children fsNodes once, linearly.
    /// </summary>
    internal class ChildrenFsNodes
    {
        internal ChildrenFsNodes(string dirPath, FsReader reader)
        {
            mDirPath = dirPath;
            mReader = reader;
        }

        internal FsNode GetFsNode(string name)
        {
            if (!IsInitialized())
                Initialize();

            // The reload happens before the lookup, so the second request for a name reads a fresh
            // listing.
            if (IsNameAlreadyProcessed(name))
                Initialize(); //reload

            return mReader.FindFsNode(mNodes, name);
        }

        internal void Clear()
        {
            if (mNodes != null)
                mNodes.Clear();
            if (mAlreadyProcessed != null)
                mAlreadyProcessed.Clear();

            mReader = null;
            mDirPath = null;
        }

        bool IsNameAlreadyProcessed(string name)
        {
            if (mAlreadyProcessed == null)
                mAlreadyProcessed = new Dictionary<string, object>(
                    PathHelper.GetPathComparer());

            if (mAlreadyProcessed.ContainsKey(name))
                return true;

            // Only the keys matter. The dictionary acts as a set of names already served.
            mAlreadyProcessed[name] = null;

            return false;
        }

        void Initialize()
        {
            mNodes = mReader.GetNodesHashed(mDirPath);
        }

        bool IsInitialized()
        {
            return (mNodes != null);
        }

        string mDirPath;
        FsReader mReader;
        Dictionary<string, FsNode> mNodes;

        Dictionary<string, object> mAlreadyProcessed;
    }
}
