/*
 * Merge progress record for one mount: the mount, the pending merge link, and lists of directory
 * conflict codes, diff item ids and file conflict item ids, all starting empty.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.Client.Commands.Merge
{
    public class MergeProgressInfo
    {
        public MountPoint Mount;
        public PendingMergeLink MergeLink;

        public List<string> DirectoryConflictCodes = new List<string>();
        public List<object> DiffItemIds = new List<object>();
        public List<object> FileConflictItemIds = new List<object>();
    }
}
