/*
 * Static helpers for repository attributes. They create, delete and rename an attribute, edit its
 * comment, and set or unset its value on another repository object. The operations that take text
 * specs parse them with SpecGenerator and resolve repository and object ids through a SpecResolver
 * seeded with the given repository. Most then call the id-based overload, which sends the request
 * to the attribute handler of the resolved repository's server. Names are checked for a length of
 * up to 100 and for object-name rules before any server call, and values are limited to 1000.
 */
using System;
using System.Text;

using Codice.LogWrapper;

using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands
{
    public static class Attribute
    {
        /// <summary>
        /// Validates the name, builds an AttributeInfo in the given repository, and returns the
        /// info that the server creates.
        /// </summary>
        public static AttributeInfo Create(
            RepositoryInfo repInfo,
            string attributeName,
            string comment)
        {
            ArgumentsCheck.CheckFieldSize(
                attributeName, LocalizedField.GetAttNameField(), 100);
            ArgumentsCheck.CheckObjectName(
                attributeName, LocalizedField.GetAttNameField());

            AttributeInfo attInfo = new AttributeInfo();

            attInfo.RepId = repInfo.Id;
            attInfo.Name = attributeName;
            attInfo.Comment = comment;

            return CmConnection.Get().GetAttributeHandler(
                repInfo.Server).CreateAttribute(repInfo.Id, attInfo);
        }

        /// <summary>
        /// The repository used for the deletion comes from the spec itself. The repInfo argument
        /// only seeds the resolver, so a spec naming another repository deletes the attribute
        /// there.
        /// </summary>
        public static void Delete(
            RepositoryInfo repInfo,
            string attributeSpec)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            AttributeSpec attSpec = specGenerator.GenAttributeSpec(
                false, attributeSpec);

            if (attSpec == null)
                throw new CmException("INCORRECT_ATT_CLIENT_SPEC", attributeSpec);

            SpecResolver specResolver = new SpecResolver(repInfo);

            RepositoryInfo repInfoFromSpec = specResolver.GetRepInfo(
                attSpec.repSpec);

            if (repInfoFromSpec == null)
                throw new CmException("NO_REP_FOR_CLIENT_SPEC", attributeSpec, "att:status@rep:default@localhost:8084");

            // An id of -1 means the spec did not match any attribute.
            long attId = specResolver.GetObjectIdFromSpec(attSpec);

            if (attId == -1)
                throw new CmException("ATT_NOT_FOUND", attributeSpec);

            Delete(repInfoFromSpec, attId);
        }

        public static void Delete(
            RepositoryInfo repInfo,
            long attId)
        {
            CmConnection.Get().GetAttributeHandler(repInfo.Server).DeleteAttribute(
                repInfo.Id, attId);
        }

        /// <summary>
        /// The new name is validated only in the id-based overload, after the attribute has been
        /// resolved.
        /// </summary>
        public static void Rename(
            RepositoryInfo repInfo,
            string attributeSpec, string newName)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            AttributeSpec attSpec = specGenerator.GenAttributeSpec(
                false, attributeSpec);

            if (attSpec == null)
                throw new CmException("INCORRECT_ATT_CLIENT_SPEC", attributeSpec);

            SpecResolver specResolver = new SpecResolver(repInfo);

            long attId = specResolver.GetObjectIdFromSpec(attSpec);

            if (attId == -1)
                throw new CmException("ATT_NOT_FOUND", attributeSpec);

            Rename(specResolver.GetRepInfo(attSpec.repSpec),
                attId, newName);
        }

        /// <summary>
        /// Both checks on the new name run before the server is contacted, so an invalid name
        /// changes nothing.
        /// </summary>
        public static void Rename(
            RepositoryInfo repInfo,
            long attId, string newName)
        {
            ArgumentsCheck.CheckFieldSize(
                newName, LocalizedField.GetAttNameField(), 100);
            ArgumentsCheck.CheckObjectName(
                newName, LocalizedField.GetAttNameField());

            CmConnection.Get().GetAttributeHandler(repInfo.Server).RenameAttribute(
                repInfo.Id, attId, newName);
        }

        /// <summary>
        /// Fetches the full AttributeInfo, replaces only its comment, and sends the whole object
        /// back through the item handler's UpdateObject rather than the attribute handler.
        /// </summary>
        public static void EditComment(
            RepositoryInfo repInfo,
            string attributeSpec, string newComment)
        {
            SpecGenerator specGenerator = new SpecGenerator();
            AttributeSpec attSpec = specGenerator.GenAttributeSpec(
                false, attributeSpec);

            if (attSpec == null)
                throw new CmException("INCORRECT_ATT_CLIENT_SPEC", attributeSpec);

            SpecResolver specResolver = new SpecResolver(repInfo);

            AttributeInfo attInfo =
                specResolver.GetObjectInfoFromSpec(attSpec) as AttributeInfo;

            if (attInfo == null)
                throw new CmException("ATT_NOT_FOUND", attributeSpec);

            attInfo.Comment = newComment;

            RepositoryInfo repInfoFromSpec = specResolver.GetRepInfo(attSpec.repSpec);

            CmConnection.Get().GetItemHandler(
                repInfoFromSpec.Server).UpdateObject(repInfoFromSpec.Id, attInfo);
        }

        /// <summary>
        /// The attribute and the object are resolved together by GetAttributeData, which also
        /// requires them to be in the same repository.
        /// </summary>
        public static void Unset(
            RepositoryInfo repInfo,
            string attributeSpec,
            string objectSpec)
        {
            AttributeData attData = GetAttributeData(repInfo, attributeSpec, objectSpec);
            Unset(attData.RepInfo, attData.AttId, attData.ObjId);
        }

        public static void Unset(
            RepositoryInfo repInfo,
            long attId,
            long objId)
        {
            CmConnection.Get().GetAttributeHandler(repInfo.Server).
                DeleteAttributeFromObject(repInfo.Id, objId, attId);
        }

        /// <summary>
        /// The value's length is checked in the id-based overload, after both specs have been
        /// resolved.
        /// </summary>
        public static void Set(
            RepositoryInfo repInfo,
            string attributeSpec,
            string objectSpec,
            string attributeValue)
        {
            AttributeData attData = GetAttributeData(repInfo, attributeSpec, objectSpec);
            Set(attData.RepInfo, attData.AttId, attData.ObjId, attributeValue);
        }

        public static void Set(
            RepositoryInfo repInfo,
            long attId,
            long objId,
            string attributeValue)
        {
            ArgumentsCheck.CheckFieldSize(
                attributeValue,
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.AttValueField),
                1000);

            // Applies a single value to a single object, using one-element arrays for the batch
            // call.
            CmConnection.Get().GetAttributeHandler(repInfo.Server).AddAttributesToObjects(
                repInfo.Id, attId, new LongArray(new long[] { objId }),
                new string[] { attributeValue });
        }

        /// <summary>
        /// Parses the object spec and the attribute spec and resolves the attribute's repository,
        /// which must match the object's repository. Both ids are then resolved, with -1 meaning
        /// not found. Each failure throws a CmException or CmClientException naming the spec at
        /// fault.
        /// </summary>
        static AttributeData GetAttributeData(
            RepositoryInfo repInfo,
            string attributeSpec,
            string objectSpec)
        {
            AttributeData result = new AttributeData();

            SpecGenerator specGenerator = new SpecGenerator();
            RepObjectSpec objSpec = specGenerator.GetRepObjectSpec(objectSpec);

            if (objSpec == null)
                specGenerator.ExceptIncorrectSpec(objectSpec);

            AttributeSpec attSpec = specGenerator.GenAttributeSpec(
                false, attributeSpec);

            if (attSpec == null)
                throw new CmException("INCORRECT_ATT_CLIENT_SPEC", attributeSpec);

            SpecResolver specResolver = new SpecResolver(repInfo);

            result.RepInfo = specResolver.GetRepInfo(attSpec.repSpec);

            if (result.RepInfo == null)
                throw new CmException("NO_REP_FOR_CLIENT_SPEC", attributeSpec, "att:status@rep:default@localhost:8084");

            RepositoryInfo objRepInfo = specResolver.GetRepInfo(
                objSpec.repSpec);

            if (!result.RepInfo.Equals(objRepInfo))
                throw new CmClientException(
                    "MUST_BE_ON_SAME_REP", attSpec, objSpec);

            result.AttId = specResolver.GetObjectIdFromSpec(attSpec);

            if (result.AttId == -1)
                throw new CmException("ATT_NOT_FOUND", attributeSpec);

            result.ObjId = specResolver.GetObjectIdFromSpec(objSpec);

            if (result.ObjId == -1)
                throw new CmException("CANT_LOCATE_OBJECT_IN_REP", objectSpec);

            return result;
        }

        /// <summary>
        /// Carries the resolved repository and the attribute and object ids from GetAttributeData
        /// to the id-based Set and Unset overloads.
        /// </summary>
        struct AttributeData
        {
            internal RepositoryInfo RepInfo;
            internal long AttId;
            internal long ObjId;
        }

        static readonly ILog mAttrLog = LogManager.GetLogger("Attribute");
    }
}
