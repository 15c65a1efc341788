/*
 * Serializable pairing of a list of differences with serialized revision merge data.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.CM.Common
{
  [Serializable]
  public class DiffResult
  {
   public List<Difference> Diffs;
   public Codice.CM.Common.Serialization.SerializedRevisionMerges MergeChanges;
  }
}
