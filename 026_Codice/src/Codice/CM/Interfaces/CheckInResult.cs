/*
 * Serializable result of a check-in, holding the resulting tree, the created changeset id and
 * text, and an after-trigger flag that starts false.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.CM.Interfaces
{
    [System.Serializable]
	public class CheckInResult
	{
        public Codice.CM.Common.Serialization.SerializedTreeNode Tree;
        public Int64 CreatedChangesetId;

        public String CreatedChangesets;

		public bool HasAfterTrigger = false;
    }
}
