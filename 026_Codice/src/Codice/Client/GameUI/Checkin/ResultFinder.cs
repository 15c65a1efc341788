/*
 * Holds the result state computed during checkin in five independent dictionaries, exposed only
 * through the IResultFinder interface. Two dictionaries are keyed by numeric item id and hold a
 * revision or a file-system protection value. Three are keyed by Guid and hold an xlink's
 * revision, its protection value or the xlink itself. Updates insert or overwrite, and lookups
 * report absence through their bool return. Only the item-id maps support removal.
 */
using System;
using System.Collections.Generic;
using Codice.Client.Common.GameUI.Checkin;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
namespace Codice.Client.GameUI.Checkin
{
    class ResultFinder : IResultFinder
    {
        /// <summary>
        /// Only the revision map is consulted, so an item that has just a protection value stored
        /// reports false here.
        /// </summary>
        bool IResultFinder.ContainsRevisionForItem(long itemId)
        {
            return mItemRevisionsCache.ContainsKey(itemId);
        }

        bool IResultFinder.TryGetResultRevision(
            long itemId,
            out RevisionInfo rev)
        {
            // When the item is missing, rev is set to null.
            return mItemRevisionsCache.TryGetValue(itemId, out rev);
        }

        void IResultFinder.UpdateResultRevision(
            long itemId,
            RevisionInfo rev)
        {
            // Indexer assignment inserts or replaces, so repeated updates for the same item keep
            // only the last revision.
            mItemRevisionsCache[itemId] = rev;
        }

        void IResultFinder.RemoveResultRevision(long itemId)
        {
            // Removing an id that is not present does nothing.
            mItemRevisionsCache.Remove(itemId);
        }

        bool IResultFinder.ContainsFsProtectionForItem(long itemId)
        {
            return mItemFsProtectionsCache.ContainsKey(itemId);
        }

        bool IResultFinder.TryGetResultFsProtection(
            long itemId,
            out int fsProtection)
        {
            // When missing, fsProtection is set to 0, so the return value, not the value, tells
            // whether a protection was stored.
            return mItemFsProtectionsCache.TryGetValue(
                itemId, out fsProtection);
        }

        void IResultFinder.UpdateResultFsProtection(
            long itemId,
            int fsProtection)
        {
            mItemFsProtectionsCache[itemId] = fsProtection;
        }

        void IResultFinder.RemoveResultFsProtection(long itemId)
        {
            mItemFsProtectionsCache.Remove(itemId);
        }

        /// <summary>
        /// Xlink results are keyed by Guid rather than item id and have no Contains or Remove
        /// counterpart; updates overwrite.
        /// </summary>
        void IResultFinder.UpdateXlinkResultRevision(
            Guid itemId,
            RevisionInfo rev)
        {
            mXlinkRevsCache[itemId] = rev;
        }

        bool IResultFinder.TryGetXlinkResultRevision(
            Guid itemId,
            out RevisionInfo rev)
        {
            return mXlinkRevsCache.TryGetValue(
                itemId, out rev);
        }

        bool IResultFinder.TryGetResultXlink(
            Guid itemId,
            out ClientXlink clientXlink)
        {
            return mXlinksCache.TryGetValue(
                itemId, out clientXlink);
        }

        void IResultFinder.UpdateXlinkResult(
            Guid itemId,
            ClientXlink clientXlink)
        {
            mXlinksCache[itemId] = clientXlink;
        }

        bool IResultFinder.TryGetXlinkResultFsProtection(
            Guid itemId,
            out int fsProtection)
        {
            return mXlinkFsProtectionsCache.TryGetValue(
                itemId, out fsProtection);
        }

        void IResultFinder.UpdateXlinkResultFsProtection(
            Guid itemId,
            int fsProtection)
        {
            mXlinkFsProtectionsCache[itemId] = fsProtection;
        }

        Dictionary<long, RevisionInfo> mItemRevisionsCache =
            new Dictionary<long, RevisionInfo>();

        Dictionary<long, int> mItemFsProtectionsCache =
            new Dictionary<long, int>();

        Dictionary<Guid, RevisionInfo> mXlinkRevsCache =
            new Dictionary<Guid, RevisionInfo>();

        Dictionary<Guid, int> mXlinkFsProtectionsCache =
            new Dictionary<Guid, int>();

        /// <summary>
        /// Kept apart from mXlinkRevsCache, so an xlink's object and its revision are stored and
        /// looked up separately.
        /// </summary>
        Dictionary<Guid, ClientXlink> mXlinksCache =
            new Dictionary<Guid, ClientXlink>();
    }
}
