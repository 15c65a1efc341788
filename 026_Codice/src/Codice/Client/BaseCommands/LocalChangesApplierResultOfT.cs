/*
 * Gathers the outcome of applying local changes: the paths touched, the skipped locks, the ignored
 * errors, and the controlled changes that the appliers edit in place.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class LocalChangesApplierResult<T>
    {
        public List<string> SkippedLocks = new List<string>();
        public List<Commands.ItemError> IgnoredErrors = new List<ItemError>();
        public List<T> ControlledChanges = new List<T>();

        /// <summary>
        /// Used as a set: values are always null, and the path comparer makes an equal path added
        /// twice count once.
        /// </summary>
        internal Dictionary<string, object> HashedPaths =
            new Dictionary<string, object>(PathHelper.GetPathComparer());

        public List<string> GetPathList()
        {
            return new List<string>(HashedPaths.Keys);
        }

        public void AddPath(string path)
        {
            HashedPaths[path] = null;
        }

        public void AddPaths(List<string> paths)
        {
            foreach (string path in paths)
                HashedPaths[path] = null;
        }
    }
}
