/*
 * Keeps imported commits in arrival order and also indexes them by CsetMark. This lets a mark be
 * looked up quickly and lets a second commit with the same mark be rejected.
 */
using System.Collections.Generic;
using Codice.Client.BaseCommands.Import;

namespace Codice.Client.BaseCommands.FastImport
{
    class CommitCollection
    {
        internal List<Commit> Commits { get { return mCommits; } }

        internal void AddCommit(Commit c)
        {
            // The duplicate check runs before either add, so the list and the dictionary always
            // hold the same commits.
            if (mCommitIds.ContainsKey(c.CsetMark))
            {
                throw new System.Exception(string.Format(
                    "Commit {0} was already added", c.CsetMark));
            }

            mCommitIds.Add(c.CsetMark, c);
            mCommits.Add(c);
        }

        internal bool ContainsCommitWithGivenMark(int mark)
        {
            return mCommitIds.ContainsKey(mark);
        }

        List<Commit> mCommits = new List<Commit>();
        Dictionary<int, Commit> mCommitIds = new Dictionary<int, Commit>();
    }
}
