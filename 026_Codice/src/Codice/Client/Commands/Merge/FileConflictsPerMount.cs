/*
 * Groups the file conflicts found in one mount with the merge's changeset ids: possibly several
 * ancestors, one source and one destination.
 */
using System.Collections.Generic;

using Codice.CM.Common.Merge;
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.Merge
{
    public class FileConflictsPerMount
    {
        public MountPointId MountId;
        public List<FileConflict> FileConflicts;

        public long[] AncestorCsetIds;
        public long SourceCsetId;
        public long DestinationCsetId;
    }
}
