/*
 * Immutable key for a history view target: repository, path, item id, revision id and a directory
 * flag. Equality compares the ids and the path, and compares the repository only when this
 * instance has one. The hash combines only the two ids.
 */
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.Details.History
{
    public class HistoryDescriptor
    {
        public bool IsDirectory { get { return mIsDirectory; } }
        public long ItemId { get { return mItemId; } }
        public long RevId { get { return mRevId; } }
        public string Path { get { return mPath; } }
        public RepositorySpec RepSpec { get { return mRepSpec; } }

        public HistoryDescriptor(
            RepositorySpec repSpec, string path, long itemId, long revId, bool isDirectory)
        {
            mRepSpec = repSpec;
            mPath = path;
            mItemId = itemId;
            mRevId = revId;
            mIsDirectory = isDirectory;
        }

        public override int GetHashCode()
        {
            // Equal descriptors share both ids and so hash alike; different pairs with the same
            // sum, such as item 1 with revision 2 and item 2 with revision 1, collide but are
            // still separated by Equals.
            return (mItemId + mRevId).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj)) return false;

            if (!(obj is HistoryDescriptor))
                return false;

            HistoryDescriptor other = obj as HistoryDescriptor;

            if (!ItemId.Equals(other.ItemId)) return false;
            if (!RevId.Equals(other.RevId)) return false;
            // Path is compared with string equality, which is ordinal and case-sensitive.
            if (Path != other.Path) return false;
            // When this descriptor has a null RepSpec the repositories are not compared at all.
            if (RepSpec != null && !RepSpec.Equals(other.RepSpec)) return false;

            return true;
        }

        bool mIsDirectory;
        long mItemId;
        long mRevId;
        string mPath;
        RepositorySpec mRepSpec;
    }
}
