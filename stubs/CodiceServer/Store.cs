// Stand-in for the version-control server's storage: what the server keeps in memory for all its clients, the
// repositories (each with its own content, see Repository), the triggers and the undo of each open transaction. The
// handlers share one store and take its lock for each call.
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace CodiceServer
{
    class Store
    {
        internal readonly List<Repository> Repositories = new List<Repository>();
        // The repositories deleted, which a repository add brings back by their name.
        internal readonly List<Repository> Deleted = new List<Repository>();
        internal readonly List<TriggerInfo> Triggers = new List<TriggerInfo>();
        // The server's read-only mode (see InfoHandler), in which check-ins are refused.
        internal bool ReadOnly;

        // What a rollback of each open transaction undoes, in the order to undo it; a commit forgets it.
        internal readonly Dictionary<Guid, List<Action>> Undo = new Dictionary<Guid, List<Action>>();

        // Records the undo of a change made in the caller's transaction; a change made outside one stays.
        internal void OnRollback(Action undo)
        {
            Guid transaction = CmCallContext.Current.GetCurrentTransaction();
            if (transaction == Guid.Empty)
                return;

            List<Action> undos;
            if (!Undo.TryGetValue(transaction, out undos))
                Undo.Add(transaction, undos = new List<Action>());

            undos.Insert(0, undo);
        }

        // Puts an object's new version, if any, in the place of the one it had, undone by a rollback.
        internal void Replace<T>(List<T> list, T previous, T next) where T : class
        {
            list.Remove(previous);
            if (next != null)
                list.Add(next);

            OnRollback(() =>
            {
                list.Remove(next);
                if (previous != null)
                    list.Add(previous);
            });
        }

        internal Repository Find(string name)
        {
            return Repositories.Find(rep => rep.Info.Name == name);
        }

        internal Repository Get(RepId repId)
        {
            Repository result = Repositories.Find(rep => rep.Info.Id.Equals(repId));
            if (result == null)
                throw new CmException("REP_NOT_FOUND", repId);

            return result;
        }
    }
}
