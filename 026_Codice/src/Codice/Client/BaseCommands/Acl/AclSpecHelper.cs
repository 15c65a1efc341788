/*
 * Turns user-supplied object specs and branch names into the object infos and branch ids that ACL
 * commands need. An object spec is parsed and rejected if it names a changeset, revision, item,
 * shelveset or workspace, or if it yields no server; it is then resolved to its object info. For
 * secured paths, every branch name is resolved in one pass into a name-to-id dictionary. That
 * dictionary is then used to build the spec branch ids, merge ids already calculated, add and
 * remove requested branches, and reject repeated ids.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Acl
{
    internal class AclSpecHelper
    {
        /// <summary>
        /// Parses and validates the spec, then resolves only its object part; the server found
        /// during validation is not used here.
        /// </summary>
        internal static ObjectInfo GetObjectInfo(
            RepositoryInfo defaultRepInfo,
            string objSpecStr)
        {
            ExtendedObjSpec extObjSpec = GetExtendedObjectSpec(
                defaultRepInfo, objSpecStr);

            if (extObjSpec == null)
                return null;

            return GetObjectInfo(defaultRepInfo, extObjSpec.ObjSpec);
        }

        internal static ExtendedObjSpec GetExtendedObjectSpec(
            RepositoryInfo defaultRepInfo,
            string objSpecStr)
        {
            SpecGenerator specGenerator = new SpecGenerator(defaultRepInfo);

            ObjectSpec objSpec = specGenerator.GetObjectSpec(objSpecStr);

            if (objSpec == null)
                specGenerator.ExceptIncorrectSpec(objSpecStr);


            // The kind checks come before the server lookup, so an unsupported kind is reported
            // even when its server would also be missing.
            if (objSpec is ChangesetSpec)
                throw new CmClientException("CANT_SET_ACL_ON_CHANGESETS");

            if (objSpec is BaseRevSpec)
                throw new CmClientException("CANT_SET_ACL_ON_REVISIONS");

            if (objSpec is ItemSpec)
                throw new CmClientException("CANT_SET_ACL_ON_ITEMS");

            if (objSpec is ShelveSpec)
                throw new CmClientException("CANT_SET_ACL_ON_SHELVESETS");

            if (objSpec is WorkspaceSpec)
                throw new CmClientException("CANT_SET_ACL_ON_WORKSPACES");

            string server = specGenerator.GetServerFromSpec(objSpec);

            if (string.IsNullOrEmpty(server))
                specGenerator.ExceptIncorrectSpec(objSpecStr);

            return new ExtendedObjSpec()
            {
                ObjSpec = objSpec,
                Server = server
            };
        }

        internal static ObjectInfo GetObjectInfo(
            RepositoryInfo defaultRepInfo,
            ObjectSpec spec)
        {
            return new SpecResolver(defaultRepInfo).GetObjectInfoFromSpec(spec);
        }

        /// <summary>
        /// Each distinct name is resolved once. Names for which the dictionary returns -1 are
        /// skipped, so the result can be shorter than branchNames.
        /// </summary>
        internal static long[] TranslateBranchNamesToIds(
            RepositoryInfo defaultRepInfo,
            RepositorySpec repSpec,
            string[] branchNames)
        {
            List<string> branchesToResolve = new List<string>(branchNames);

            BranchNameIdDictionary nameIdDictionary =
                ResolveBranchNames(defaultRepInfo, repSpec, branchesToResolve);

            return GenerateBranchIdArray(branchNames, nameIdDictionary);
        }

        internal static long[] BuildBranchIdsFromAclParams(
            RepositoryInfo defaultRepInfo,
            RepositorySpec repSpec,
            AclParams aclParams)
        {
            return BuildBranchIdsFromAclParams(
                defaultRepInfo, repSpec, aclParams, new long[0]);
        }

        /// <summary>
        /// Example: SecuredPathSpecBranches [main] resolves to [3]; merging already-calculated
        /// [3,7] gives [3,7]; adding a branch with id 9 gives [3,7,9]; removing id 7 gives [3,9];
        /// the duplicate check then passes.
        /// </summary>
        internal static long[] BuildBranchIdsFromAclParams(
            RepositoryInfo defaultRepInfo,
            RepositorySpec repSpec,
            AclParams aclParams,
            long[] alreadyCalculatedSpecBranches)
        {
            List<string> branchesToResolve = new List<string>();

            branchesToResolve.AddRange(aclParams.SecuredPathBranchesToAdd);
            branchesToResolve.AddRange(aclParams.SecuredPathBranchesToRemove);
            branchesToResolve.AddRange(aclParams.SecuredPathSpecBranches);

            // All three name lists are resolved together, so every name must parse, belong to
            // repSpec's repository and exist. If any name fails, this throws before any id list is
            // built.
            BranchNameIdDictionary nameIdDictionary =
                ResolveBranchNames(defaultRepInfo, repSpec, branchesToResolve);

            List<long> securedPathSpecBranches = new List<long>(
                GenerateBranchIdArray(
                    aclParams.SecuredPathSpecBranches, nameIdDictionary));

            AddAlreadyCalculatedSpecBranches(
                securedPathSpecBranches, alreadyCalculatedSpecBranches);

            long[] securedPathBranches = FilterBranchIds(
                securedPathSpecBranches, nameIdDictionary, aclParams);

            // Merging and adding skip ids already present, so a repeat can only come from the spec
            // branch list itself, such as the same name listed twice.
            CheckDuplicates(securedPathBranches, nameIdDictionary);

            return securedPathBranches;
        }

        /// <summary>
        /// Order does not matter: the counts must match and every old id must appear among the new
        /// ones. Only membership is tested, not how many times an id occurs.
        /// </summary>
        internal static bool AreTheSameIds(
            long[] oldIDs,
            long[] newIDs)
        {
            List<long> currentIds = new List<long>(oldIDs);
            List<long> newerIds = new List<long>(newIDs);

            if (currentIds.Count != newerIds.Count)
                return false;

            foreach (long id in currentIds)
                if (!newerIds.Contains(id))
                    return false;

            return true;
        }

        /// <summary>
        /// repSpec is resolved to its repository info first, so branch specs are generated and
        /// resolved against that repository rather than the default one. A name whose spec points
        /// to another repository throws DIFFERENT_REPOSITORY_BR_SPECS, and one that does not
        /// resolve to a BranchInfo throws BR_NOT_FOUND.
        /// </summary>
        static BranchNameIdDictionary ResolveBranchNames(
            RepositoryInfo defaultRepInfo,
            RepositorySpec repSpec,
            List<string> branchNames)
        {
            RepositoryInfo repInfo =
                new SpecResolver(defaultRepInfo).GetRepInfo(repSpec);

            SpecResolver specResolver = new SpecResolver(repInfo);
            SpecGenerator specGenerator = new SpecGenerator(repInfo);

            BranchNameIdDictionary result = new BranchNameIdDictionary();

            foreach (string branchName in branchNames)
            {
                // A repeated name is looked up only once; later occurrences are skipped.
                if (result.ContainsBranchName(branchName))
                    continue;

                BranchSpec branchSpec = specGenerator.GenBranchSpec(false, branchName);
                if (branchSpec == null)
                {
                    specGenerator.ExceptIncorrectSpec(branchName);
                }

                if (!branchSpec.repSpec.Equals(repSpec))
                {
                    throw new CmClientException("DIFFERENT_REPOSITORY_BR_SPECS");
                }

                BranchInfo branchInfo =
                    specResolver.GetObjectInfoFromSpec(branchSpec) as BranchInfo;

                if (branchInfo == null)
                {
                    throw new CmException("BR_NOT_FOUND", branchName);
                }

                result.AddEntry(branchInfo.Id, branchName);
            }

            return result;
        }

        /// <summary>
        /// Appends only ids not yet in the list, so spec branches keep their order and come first.
        /// </summary>
        static void AddAlreadyCalculatedSpecBranches(
            List<long> securedPathSpecBranches,
            long[] alreadyCalculatedSpecBranches)
        {
            foreach (long id in alreadyCalculatedSpecBranches)
            {
                if (securedPathSpecBranches.Contains(id))
                    continue;

                securedPathSpecBranches.Add(id);
            }
        }

        /// <summary>
        /// Changes currentBranchIds in place. Additions are applied before removals, so a branch
        /// named in both lists ends up removed, and removing an absent id does nothing.
        /// </summary>
        static long[] FilterBranchIds(
            List<long> currentBranchIds,
            BranchNameIdDictionary nameIdDictionary,
            AclParams aclParams)
        {
            long[] newBranchIds = GenerateBranchIdArray(
                aclParams.SecuredPathBranchesToAdd, nameIdDictionary);

            long[] oldBranchIds = GenerateBranchIdArray(
                aclParams.SecuredPathBranchesToRemove, nameIdDictionary);

            foreach (long newId in newBranchIds)
            {
                if (currentBranchIds.Contains(newId))
                    continue;

                currentBranchIds.Add(newId);
            }

            foreach (long removeId in oldBranchIds)
            {
                if (!currentBranchIds.Contains(removeId))
                    continue;

                currentBranchIds.Remove(removeId);
            }

            return currentBranchIds.ToArray();
        }

        /// <summary>
        /// Keeps the input order and any repeats, dropping only names whose id comes back as -1.
        /// </summary>
        static long[] GenerateBranchIdArray(
            string[] branchNames,
            BranchNameIdDictionary nameIdDictionary)
        {
            List<long> result = new List<long>();

            long id;
            foreach (string branchName in branchNames)
            {
                id = nameIdDictionary.GetBranchId(branchName);

                if (id == -1)
                {
                    continue;
                }

                result.Add(id);
            }

            return result.ToArray();
        }

        /// <summary>
        /// A null or empty array passes. Otherwise the first id seen a second time triggers
        /// DUPLICATED_BR_SPECIFIED, reported with the name the dictionary maps to that id.
        /// </summary>
        static void CheckDuplicates(
            long[] newBrIds,
            BranchNameIdDictionary nameIdDictionary)
        {
            if (newBrIds == null || newBrIds.Length == 0)
                return;

            List<long> currentIds = new List<long>();
            foreach (long brId in newBrIds)
            {
                if (currentIds.Contains(brId))
                {
                    ThrowDuplicatedIdExpection(nameIdDictionary, brId);
                    return;
                }

                currentIds.Add(brId);
            }
        }

        static void ThrowDuplicatedIdExpection(
            BranchNameIdDictionary nameIdDictionary, long id)
        {
            string bydDupName = nameIdDictionary.GetBranchName(id);

            throw new CmClientException("DUPLICATED_BR_SPECIFIED", bydDupName);
        }
    }
}
