/*
 * Data holder that describes a repository object shown in a diff view: repository, user, spec,
 * GUID, comment, time stamp and a left-side object. ObjectShortGuid is recomputed from ObjectGuid
 * on every read.
 */
using System;

using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.Diff
{
    public class DiffViewObjectMetadata
    {
        public RepositorySpec RepSpec;
        public RepObjectInfo RepObject;
        public string UserName;
        public string ObjectSpec;
        public string ObjectGuid;
        public string Comment;
        public DateTime TimeStamp;
        public RepObjectInfo LeftRepObject;

        public string ObjectShortGuid { get { return ShortGuid.Get(ObjectGuid); } }
    }
}
