/*
 * Serializable merge-to result holding the merge result, the created changeset id and changesets
 * created for xlinks per repository.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
  [Serializable]
  public sealed class MergeToResult
  {
   public MergeResult MergeResult;
   public long CreatedChangesetId;

    [Serializable]
    public class XlinkChangeset
      {
      public string RepositoryName;
      public int ChangesetId;
      }

   public List<XlinkChangeset> CreatedChangetIdsForXlinks;
  }
}
