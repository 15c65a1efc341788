/*
 * Models path transformation rules for delete, make root and move. Each holds a path and a
 * Transformations value and prints itself as its prefix followed by its arguments.
 * ExtendedTransformerRule ties a rule to a mount id and an item id.
 */
using Codice.Client.Commands.Mount;

namespace Codice.Client.Commands.TransformerRule
{
    /// <summary>
    /// Path and transformation are set only through the protected constructor and are exposed
    /// read-only.
    /// </summary>
    public abstract class TransformerRule
    {
        protected string mPath;
        protected Transformations mTransformation;

        public string Path
        {
            get { return mPath; }
        }

        public Transformations Transformation
        {
            get { return mTransformation; }
        }

        protected TransformerRule(string path, Transformations transformation)
        {
            mPath = path;
            mTransformation = transformation;
        }
    }

    public class TransformerDeleteRule : TransformerRule
    {
        public const string PREFIX = "rm";

        public TransformerDeleteRule(string path)
            : base(path, Transformations.Delete)
        { }

        public override string ToString()
        {
            // For path /src this gives rm /src.
            return PREFIX + " " + mPath;
        }
    }

    public class TransformerMakeRootRule : TransformerRule
    {
        public const string PREFIX = "makeroot";

        public TransformerMakeRootRule(string path)
            : base(path, Transformations.MakeRoot)
        { }

        public override string ToString()
        {
            // Gives makeroot, a space, and the path.
            return PREFIX + " " + mPath;
        }
    }

    public class TransformerMoveRule : TransformerRule
    {
        public const string PREFIX = "mv";

        private string mDestination;

        public string Destination
        {
            get { return mDestination; }
        }

        public TransformerMoveRule(string path, string destination)
            : base(path, Transformations.Move)
        {
            mDestination = destination;
        }

        public override string ToString()
        {
            // Source and destination are joined by single spaces and written as is, so for /a and
            // /b it gives mv /a /b.
            return PREFIX + " " + mPath + " " + mDestination;
        }
    }

    /// <summary>
    /// Binds a rule to the mount and item it applies to; all three values are fixed at construction
    /// and the item id is untyped.
    /// </summary>
    public class ExtendedTransformerRule
    {
        public MountPointId MountId
        {
            get { return mMountId; }
        }

        public object ItemId
        {
            get { return mItemId; }
        }

        public TransformerRule Rule
        {
            get { return mRule; }
        }

        public ExtendedTransformerRule(MountPointId mountId, object itemId, TransformerRule rule)
        {
            mMountId = mountId;
            mItemId = itemId;
            mRule = rule;
        }

        protected MountPointId mMountId;
        protected TransformerRule mRule;
        protected object mItemId;
    }
}
