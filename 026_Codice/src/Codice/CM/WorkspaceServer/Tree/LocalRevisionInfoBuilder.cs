/*
 * Builds the revision information for an item added locally and not yet checked in.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
 public static class LocalRevisionInfoBuilder
 {
  public static RevisionInfo BuildLocalAddRevisionInfo(
   RepId repId, long brId, long itemId, EnumRevisionType revType, SEID owner)
  {
   // Id, Changeset and ParentId are set to -1 and CheckedOut to true; a null owner falls back to
   // the current user's SEID.
   return new RevisionInfo()
   {
    Id = -1,
    BranchId = brId,
    Changeset = -1,
    ItemId = itemId,
    Owner = owner != null ? owner : UserInfo.Get().GetCurrentSEID(),
    ParentId = -1,
    CheckedOut = true,
    Type = revType,
    RepId = repId
   };
  }
 }
}
