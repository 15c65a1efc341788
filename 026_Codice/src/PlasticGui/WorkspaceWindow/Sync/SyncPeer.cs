/*
 * One end of a sync replication: it holds a repository spec, which must not be null, and exposes
 * it as a name, a server and a spec. Each subclass supplies the SyncView it belongs to.
 */
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public abstract class SyncPeer
    {
        public string Name
        {
            get { return mRepSpec.ToString(); }
        }

        public string Server
        {
            get { return mRepSpec.Server; }
        }

        public abstract SyncView SyncView { get; }

        public RepositorySpec Repository
        {
            get { return mRepSpec; }
        }

        public SyncPeer(RepositorySpec repSpec)
        {
            if (repSpec == null)
                throw new System.ArgumentNullException("repSpec");

            mRepSpec = repSpec;
        }

        RepositorySpec mRepSpec;
    }
}
