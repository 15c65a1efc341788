/*
 * Serializable revision spec given by path, item id, label, branch or changeset; the numeric
 * fields default to Constants.NullId.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class RevSpec : BaseRevSpec
    {
        public string cmPath;
        public Int64 itemId = Constants.NullId;
        public string lbName;
        public string brName;
        public Int64 changesetNumber = Constants.NullId;
    }
}
