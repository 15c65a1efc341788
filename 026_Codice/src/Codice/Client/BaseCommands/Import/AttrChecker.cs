/*
 * Answers file-attribute questions for import paths mostly from an in-memory map of changes, not
 * from disk. Callers register each change with AddEntry, keyed by its destination path. Any path
 * that was never registered then counts as a directory, and only modified entries carry a
 * permission value. Binary detection reads content through the optional data provider when the
 * path is registered and prediction is requested, and otherwise judges by the extension alone.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Import
{
    internal class AttrChecker : ICheckItemAttributes
    {
        /// <summary>
        /// Supplies the path of a file holding a registered change's content, which content-based
        /// binary prediction reads.
        /// </summary>
        internal interface IAddedDataProvider
        {
            string GetContentFile(Commit.Change added);
        }

        internal AttrChecker(IAddedDataProvider dataProvider)
        {
            mDataProvider = dataProvider;
        }

        internal void AddEntry(Commit.Change added)
        {
            if (added is Commit.Modified)
            {
                // Dictionary.Add throws on a duplicate key, so registering two changes for the
                // same path fails.
                mAdded.Add(((Commit.Modified)added).Path, added);
                return;
            }

            if (added is ImportCommit.Copied)
            {
                mAdded.Add(((ImportCommit.Copied)added).DstPath, added);
                return;
            }

            if (added is Commit.Renamed)
            {
                mAdded.Add(((Commit.Renamed)added).DstPath, added);
                return;
            }

            // Any other change type, such as a deletion, is rejected here.
            throw new NotSupportedException(string.Format(
                "Unexpected change type. Change:{0}", added.ToString()));
        }

        //ICheckItemAttributes
        public char GetDirectorySeparator()
        {
            return '/';
        }

        public bool IsDirectory(string path)
        {
            // A path is a directory exactly when no change was registered for it: after AddEntry
            // of a change for "/src/a.cs", that path is a file while "/src" is a directory.
            return !mAdded.ContainsKey(path);
        }

        public int GetItemFSProtection(string path, bool bIsDir)
        {
            // Directories, unregistered paths and non-modified changes all report -1, meaning no
            // protection is known.
            if (bIsDir)
                return -1;

            if (!mAdded.ContainsKey(path))
                return -1;

            Commit.Change added = mAdded[path];
            if (added is Commit.Modified)
                return ((Commit.Modified)added).Chmod;

            return -1;
        }

        public int GetItemFSProtection(FsNode node)
        {
            return node.Protection;
        }

        public string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public string GetFileName(string path)
        {
            // Only '/' separates names, matching GetDirectorySeparator: "a/b/c.txt" gives "c.txt",
            // and a path with no slash is returned whole.
            int idx = path.LastIndexOf('/');
            if (idx == -1)
                return path;

            return path.Substring(idx + 1);
        }

        public bool IsBinary(string path, bool bUseFileTypePredictor)
        {
            Commit.Change added = null;

            if (!mAdded.TryGetValue(path, out added))
                return IsBinaryPath(path);

            // Content prediction needs both a provider and the caller's request; without either,
            // the extension alone decides.
            if (mDataProvider == null || !bUseFileTypePredictor)
                return IsBinaryPath(path);

            return IsBinaryContent(path, mDataProvider.GetContentFile(added));
        }

        public bool IsSymlink(string path)
        {
            return Platform.IsSymlink(path);
        }

        bool IsBinaryContent(string path, string contentPath)
        {
            return PredictFileIsBinary.CheckWithPrediction(path, contentPath);
        }

        bool IsBinaryPath(string path)
        {
            return PredictFileIsBinary.CheckFromExtension(path);
        }

        Dictionary<string, Commit.Change> mAdded =
            new Dictionary<string, Commit.Change>();

        IAddedDataProvider mDataProvider;
    }
}
