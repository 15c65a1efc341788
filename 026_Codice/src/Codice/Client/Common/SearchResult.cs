/*
 * Holds one search hit: a display name, an array of extra strings and a free tag object.
 * PathSearchResult reuses the tag to carry the item's full path and adds a directory flag, so its
 * FullPath and Tag read and write the same field.
 */
namespace Codice.Client.Common
{
    public class SearchResult
    {
        public SearchResult(string name, string[] parameters, object tag)
        {
            mName = name;
            mParameters = parameters;
            mTag = tag;
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public string[] Parameters
        {
            get { return mParameters; }
            set { mParameters = value; }
        }

        public object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }

        protected string mName;
        protected string[] mParameters;
        protected object mTag;
    }

    public class PathSearchResult : SearchResult
    {
        public PathSearchResult(string name, string[] parameters, string fullPath, bool isDirectory)
            : base (name, parameters, fullPath)
        {
            mIsDirectory = isDirectory;
        }

        public bool IsDirectory
        {
            get { return mIsDirectory; }
            set { mIsDirectory = value; }
        }

        public string FullPath
        {
            // The as cast yields null when Tag was set to something other than a string.
            get { return (mTag as string); }
            set { mTag = value; }
        }

        bool mIsDirectory;
    }
}
