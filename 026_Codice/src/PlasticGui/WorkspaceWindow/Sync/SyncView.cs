/*
 * A named sync view that holds an untyped list of replication sources. Equality and the hash code
 * depend only on the name.
 */
using System;
using System.Collections;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public class SyncView
    {
        public string Name
        {
            get { return mName; }
            // Equals and GetHashCode both read this name. Renaming a view that is already stored
            // in a hashed collection therefore changes its hash while it stays in its old bucket.
            set { mName = value; }
        }

        public IList ReplicationSources
        {
            get { return mReplicationSources; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SyncView))
                return false;

            SyncView objAsSyncView = obj as SyncView;

            // Only names are compared, so two views with the same name but different sources count
            // as equal.
            return mName == objAsSyncView.mName;
        }

        public override int GetHashCode()
        {
            return mName.GetHashCode();
        }

        public SyncView(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Invalid sync view name", "Name");

            mName = name;

            mReplicationSources = new ArrayList();
        }

        string mName;

        IList mReplicationSources;
    }
}
