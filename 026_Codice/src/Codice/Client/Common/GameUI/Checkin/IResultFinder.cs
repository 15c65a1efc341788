/*
 * Holds result revisions and file-system protection values for items with long ids, plus matching
 * entries for xlinks with Guid ids. Each kind follows a Contains, TryGet and Update pattern. The
 * TryGet methods return the value through an out parameter and report success through their bool
 * result.
 */
using System;

using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;

namespace Codice.Client.Common.GameUI.Checkin
{
    public interface IResultFinder
    {
        bool ContainsRevisionForItem(long itemId);

        bool TryGetResultRevision(long itemId, out RevisionInfo rev);

        void UpdateResultRevision(long itemId, RevisionInfo rev);

        /// <summary>
        /// Remove calls exist only for the long-keyed entries. The Guid-keyed xlink entries have no
        /// remove or contains method here.
        /// </summary>
        void RemoveResultRevision(long itemId);        
        
        bool ContainsFsProtectionForItem(long itemId);
        /// <summary>
        /// The protection is passed as a plain int, and no type limits its values.
        /// </summary>
        bool TryGetResultFsProtection(long itemId, out int fsProtection);
        void UpdateResultFsProtection(long itemId, int fsProtection);

        void RemoveResultFsProtection(long itemId);

        void UpdateXlinkResultRevision(
            Guid itemId,
            RevisionInfo rev);

        bool TryGetXlinkResultRevision(
            Guid itemId,
            out RevisionInfo rev);

        bool TryGetResultXlink(
            Guid itemId, out ClientXlink clientXlink);

        void UpdateXlinkResult(
            Guid itemId, ClientXlink clientXlink);

        bool TryGetXlinkResultFsProtection(Guid itemId, out int fsProtection);
        void UpdateXlinkResultFsProtection(Guid itemId, int fsProtection);
    }
}
