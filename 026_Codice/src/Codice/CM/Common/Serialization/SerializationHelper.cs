/*
 * Supports writing owner SEIDs once, as a shared table, and reading them back by index. On write,
 * objects get sequential short ids in a Hashtable cache and are written out in id order. On read,
 * the SEID array is read back. The Resolve methods then walk a merge conflict, its differences and
 * its composed conflicts, and replace each owner whose Data holds an index as text with the
 * matching array entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.CM.Common.Serialization
{
    public class SerializationHelper
    {
        /// <summary>
        /// Resolves the source and destination differences first, then recurses into the composed
        /// conflict for file conflicts; a null Composed ends the recursion at the null check.
        /// </summary>
        public void ResolveSEIDFielsMergeConflict(
            Codice.CM.Common.Merge.MergeConflict conflict, SEID[] seids)
        {
            if(conflict == null)
                return;

            ResolveSEIDFielsDifference(conflict.SrcDiff, seids);
            ResolveSEIDFielsDifference(conflict.DstDiff, seids);

            if (conflict is IntermediateFileConflict)
            {
                IntermediateFileConflict interConflict =
                    (IntermediateFileConflict)conflict;

                ResolveSEIDFielsMergeConflict(interConflict.Composed, seids);

                // An intermediate conflict without a result revision stops here, after its
                // composed conflict has been resolved.
                if (interConflict.ResultRevision == null)
                    return;

                interConflict.ResultRevision.Owner = ResolveSEIDField(
                    interConflict.ResultRevision.Owner, seids);
            }
            else if (conflict is FileConflict)
            {
                FileConflict fileConflict =
                    (FileConflict)conflict;

                ResolveSEIDFielsMergeConflict(fileConflict.Composed, seids);
            }
            else if (conflict is RenameResolutionConflict)
            {
                RenameResolutionConflict renameConflict = 
                    (RenameResolutionConflict)conflict;

                ResolveSEIDFielsDifference(renameConflict.DestinationRenameToApply, seids);
            }
        }

        public void ResolveSEIDFielsDifference(Difference diff, SEID[] seids)
        {
            // A difference without revision info is skipped entirely, so its Base and moved-source
            // owners are left unchanged.
            if (diff == null || diff.RevInfo == null)
                return;

            diff.RevInfo.Owner = ResolveSEIDField(diff.RevInfo.Owner, seids);

            if (diff.Base != null)
                diff.Base.Owner = ResolveSEIDField(diff.Base.Owner, seids);

            if (diff is DiffMoved)
            {
                DiffMoved diffMoved = (DiffMoved)diff;

                if (diffMoved.SrcRevInfo == null)
                    return;

                diffMoved.SrcRevInfo.Owner = ResolveSEIDField(
                    diffMoved.SrcRevInfo.Owner, seids);
            }
        }

        public SEID ResolveSEIDField(SEID owner, SEID[] seids)
        {         
            // Owner.Data is parsed as a decimal index. For example, "2" with three seids returns
            // seids[2], while "3" or "-1" gives null. Non-numeric data makes int.Parse throw.
            int index = int.Parse(owner.Data);

            if ((index < 0) || (index >= seids.Length))
            {
                return null;
            }

            return seids[index];
        }

        /// <summary>
        /// Returns -1 for null; otherwise returns the existing id, or adds the object and returns a
        /// new id.
        /// </summary>
        public static short GetObjectIdFromCache(object obj, Hashtable cache)
        {
            if (obj == null)
                return -1;

            if (cache.Contains(obj))
                return (short)cache[obj];

            return AddObjectToCache(obj, cache);
        }

        public static short AddObjectToCache(Object obj, Hashtable cache)
        {
            // The id is the count before insertion, so ids run 0, 1, 2 in insertion order. Values
            // are stored as boxed shorts, so readers must unbox them as short.
            short id = (short)cache.Count;
            cache[obj] = id;
            return id;
        }

        /// <summary>
        /// Inverts the cache by placing each key at its id. This relies on the ids being exactly 0
        /// to Count-1, as AddObjectToCache assigns them.
        /// </summary>
        public object[] GetSortedListFromCache(Hashtable cache)
        {
            object[] result = new object[cache.Count];

            foreach(object k in cache.Keys)
            {
                short id = (short)cache[k];
                result[id] = k;
            }

            return result;
        }

        public void SerializeSEIDHashtable(
            Hashtable SEIDCache, PlasticBinaryWriter writer)
        {
            object[] sortedSEIDList = GetSortedListFromCache(
                SEIDCache);

            // The count comes first and then each SEID in id order, so an array index on the
            // reading side equals the id written in place of an owner.
            writer.WriteInt32(sortedSEIDList.Length);

            foreach(SEID seid in sortedSEIDList)
            {
                SerializedSecurityObjectManager.SerializeSEID(seid, writer);
            }
        }


        /// <summary>
        /// Reads the count-prefixed list written by SerializeSEIDHashtable; entries written as null
        /// come back null through DeserializeSEID.
        /// </summary>
        public SEID[] DeserializeSEIDArray(PlasticBinaryReader reader)
        {
            int length = reader.ReadInt32();

            List<SEID> seids = new List<SEID>();

            for (int i = 0; i < length; i++)
            {
                seids.Add(SerializedSecurityObjectManager.DeserializeSEID(
                    reader));
            }

            return seids.ToArray();
        }
    }
}
