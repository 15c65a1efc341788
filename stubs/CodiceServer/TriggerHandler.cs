// Stand-in for the version-control server's trigger handler: creates, finds, edits and deletes the store's triggers
// and lists them, each kind in the order of its positions; the other calls are not served, and the stand-in runs no
// trigger itself.
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class TriggerHandler : ITriggerHandler
    {
        internal TriggerHandler(Store store)
        {
            mStore = store;
        }

        // A trigger without a position goes after the others of its kind.
        public TriggerInfo CreateTrigger(TriggerInfo trigger)
        {
            lock (mStore)
            {
                TriggerInfo[] sameKind = GetTriggerList(trigger.Type, trigger.EventType);
                if (trigger.Position < 0)
                    trigger.Position = sameKind.Length == 0 ? 1 : sameKind[sameKind.Length - 1].Position + 1;
                else if (Array.Exists(sameKind, other => other.Position == trigger.Position))
                    throw new CmException("TRIGGER_INVALID_POSITION", trigger.Position);

                trigger.Id = mStore.Triggers.Count == 0 ? 1 : mStore.Triggers[mStore.Triggers.Count - 1].Id + 1;
                trigger.Owner = Repository.Caller();
                mStore.Triggers.Add(trigger);
                return trigger;
            }
        }

        public TriggerInfo[] GetTriggerList(EnumTriggerType type, EnumTriggerEventType subtype)
        {
            lock (mStore)
            {
                List<TriggerInfo> result = mStore.Triggers.FindAll(
                    trigger => trigger.Type == type && trigger.EventType == subtype);
                result.Sort((a, b) => a.Position.CompareTo(b.Position));
                return result.ToArray();
            }
        }

        public TriggerInfo[] GetFullTriggerList()
        {
            lock (mStore)
                return mStore.Triggers.ToArray();
        }

        // The trigger of that kind at that position.
        public void DeleteTrigger(TriggerInfo trigger)
        {
            lock (mStore)
            {
                TriggerInfo stored = GetTrigger(trigger.Type, trigger.EventType, trigger.Position);
                if (stored == null)
                    throw new CmException("TRIGGER_NOT_EXISTS");

                mStore.Triggers.Remove(stored);
            }
        }

        // The trigger of that id takes the name, script, filter and position given.
        public void UpdateTrigger(TriggerInfo trigger)
        {
            lock (mStore)
            {
                int index = mStore.Triggers.FindIndex(other => other.Id == trigger.Id);
                if (index < 0)
                    throw new CmException("TRIGGER_NOT_EXISTS");
                if (Array.Exists(GetTriggerList(trigger.Type, trigger.EventType),
                    other => other.Id != trigger.Id && other.Position == trigger.Position))
                    throw new CmException("TRIGGER_INVALID_POSITION", trigger.Position);

                mStore.Triggers[index] = trigger;
            }
        }

        public TriggerInfo GetTriggerById(long id) { throw new NotSupportedException(); }
        // Null when there is none.
        public TriggerInfo GetTrigger(EnumTriggerType type, EnumTriggerEventType subtype, int position)
        {
            lock (mStore)
                return Array.Find(GetTriggerList(type, subtype), trigger => trigger.Position == position);
        }

        public void ExecuteAfterTrigger(Guid trId) { throw new NotSupportedException(); }

        readonly Store mStore;
    }
}
