/*
 * Describes one side of a diff: repository and revision, display name, path, extension, child
 * items, and local file details.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class DiffMember
    {
        public RepositoryInfo repInfo = null;
        public RevisionInfo revInfo = null;
        public string symbolicName = null;

        public string path = null;
        public string fileExt = null;

        public ChildItem[] children;
        public EnumRevisionType type;

        public bool bLocal = false;
        public string file = null;

        public int FsProtection = -1;

        public bool IsEmptyRevision = false;

        /// <summary>
        /// A member with no revision info counts as private.
        /// </summary>
        public bool IsPrivate()
        {
            return revInfo == null;
        }

        public bool IsLocal()
        {
            return bLocal;
        }

        /// <summary>
        /// Reuses symbolicName to carry the message, replacing any name set before, and flags the
        /// revision as empty.
        /// </summary>
        public void SetRevisionAsEmpty(string message)
        {
            symbolicName = message;
            IsEmptyRevision = true;
        }
    }
}
