// Stand-in for the version-control server's attribute handler: creates, renames and deletes the attributes of the
// store's repositories (listed by find queries, see Queries), finds them by name, sets an attribute's value on objects
// that exist (branches, changesets, labels, revisions, code reviews; one value an attribute and object), unsets it and
// reads the values back by object or by attribute; the other calls are not served.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class AttributeHandler : IAttributeHandler
    {
        internal AttributeHandler(Store store)
        {
            mStore = store;
        }

        public AttributeInfo CreateAttribute(RepId repId, AttributeInfo attrInfo)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                if (GetAttributeInfoByName(repId, attrInfo.Name) != null)
                    throw new CmException("ATT_ALREADY_EXISTS", attrInfo.Name);

                AttributeInfo result = repository.New(new AttributeInfo { Name = attrInfo.Name, Comment = attrInfo.Comment });
                repository.Attributes.Add(result);
                mStore.OnRollback(() => repository.Attributes.Remove(result));
                return result;
            }
        }

        public AttributeInfo GetAttributeInfoByName(RepId repId, string attributeName)
        {
            lock (mStore)
                return mStore.Get(repId).Attributes.Find(att => att.Name == attributeName);
        }

        // A value set again on an object replaces the one it had.
        public void AddAttributesToObjects(RepId repId, long attributeId, LongArray objectIds, string[] attributeValues)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                AttributeInfo attribute = GetAttribute(repository, attributeId);

                for (int i = 0; i < objectIds.Length; i++)
                {
                    RepObjectInfo target = repository.FindObject(objectIds.Data[i]);
                    if (target == null)
                        throw new CmException("CANT_LOCATE_OBJECT_IN_REP", objectIds.Data[i]);

                    AttributeRealizationInfo previous = repository.AttributeValues.Find(
                        value => value.IdAttribute == attributeId && value.SourceObject.Id == target.Id);
                    AttributeRealizationInfo result = repository.New(new AttributeRealizationInfo
                    {
                        IdAttribute = attributeId, SourceObject = target, AttributeName = attribute.Name,
                        Value = attributeValues[i]
                    });
                    mStore.Replace(repository.AttributeValues, previous, result);
                }
            }
        }

        public IList GetAttributeRealizationForObjects(RepId repId, IList objIds)
        {
            lock (mStore)
                return mStore.Get(repId).AttributeValues.FindAll(value => objIds.Contains(value.SourceObject.Id));
        }

        public IList GetValuesForAttribute(RepId repId, string attributeName)
        {
            lock (mStore)
            {
                return mStore.Get(repId).AttributeValues.Where(value => value.AttributeName == attributeName)
                    .Select(value => value.Value).Distinct().ToList();
            }
        }

        // The attribute goes with the values it had.
        public void DeleteAttribute(RepId repId, long attributeId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                mStore.Replace(repository.Attributes, GetAttribute(repository, attributeId), null);
                foreach (AttributeRealizationInfo value in repository.AttributeValues.FindAll(value => value.IdAttribute == attributeId))
                    mStore.Replace(repository.AttributeValues, value, null);
            }
        }

        public void RenameAttribute(RepId repId, long attributeId, string newName)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                AttributeInfo attribute = GetAttribute(repository, attributeId);
                if (GetAttributeInfoByName(repId, newName) != null)
                    throw new CmException("ATT_ALREADY_EXISTS", newName);

                attribute.Name = newName;
                repository.AttributeValues.FindAll(value => value.IdAttribute == attributeId)
                    .ForEach(value => value.AttributeName = newName);
            }
        }

        public void DeleteAttributeFromObject(RepId repId, long objectId, long attributeId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                mStore.Replace(repository.AttributeValues, repository.AttributeValues.Find(
                    value => value.IdAttribute == attributeId && value.SourceObject.Id == objectId), null);
            }
        }

        public AttributeInfo GetAttributeInfo(RepId repId, long attributeId) { throw new NotSupportedException(); }
        public IList<AttributeRealizationInfo> GetAttributeRealizationForObjects(RepId repId, string attribute, IList<long> objIds) { throw new NotSupportedException(); }

        static AttributeInfo GetAttribute(Repository repository, long attributeId)
        {
            AttributeInfo result = repository.Attributes.Find(att => att.Id == attributeId);
            if (result == null)
                throw new CmException("ATT_NOT_FOUND", attributeId);

            return result;
        }

        readonly Store mStore;
    }
}
