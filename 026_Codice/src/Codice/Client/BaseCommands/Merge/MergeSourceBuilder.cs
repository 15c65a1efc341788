/*
 * Turns the specs of a merge into a MergeSource holding the repository, the ancestor, source and
 * destination changeset ids, the destination branch id and the merge option flags. The options are
 * computed first from MergeParameters. The repository comes from the source spec, and when no
 * default repository is given, the resolver is rebuilt on it so that every later spec resolves
 * there. The source is resolved after the ancestor because a cherry-picked branch replaces the
 * ancestor and adds the Interval flag. Each Get*Info helper throws a CmException with an error key
 * and the missing name or number when the lookup finds nothing.
 */
using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.Merge
{
    public static class MergeSourceBuilder
    {
        public static MergeSource BuildMergeSource(
            RepositoryInfo defaultRepInfo, ChangesetSpec ancestorSpec, ObjectSpec sourceSpec,
            RepObjectSpec destinationSpec, MergeParameters mergeParameters)
        {
            // The resolver starts on the given default repository, which may be null.
            SpecResolver specResolver = new SpecResolver(defaultRepInfo);

            MergeSource result = new MergeSource();

            result.mergeOptions = GetMergeOptions(mergeParameters);

            // The source spec must be a RepObjectSpec, because its repository spec is read through
            // a cast.
            result.repInfo = specResolver.GetRepInfo(((RepObjectSpec)sourceSpec).repSpec);

            // Without a default repository, the ancestor, source and destination specs are all
            // resolved against the source's repository.
            if (defaultRepInfo == null)
                specResolver = new SpecResolver(result.repInfo);

            // -1 stands for no ancestor given.
            result.ancestorCsetId = ancestorSpec == null ?
                -1 : GetChangesetInfo(ancestorSpec, specResolver).ChangesetId;

            FillSource(sourceSpec, mergeParameters.CherryPicking, specResolver, result);

            FillDestination(destinationSpec, specResolver, result);

            return result;
        }

        static void FillSource(
            ObjectSpec sourceSpec,
            bool cherryPicking,
            SpecResolver resolver,
            MergeSource result)
        {
            // Changeset, label and shelve sources give their changeset directly; any other spec is
            // treated as a branch and cast to BranchSpec.
            if (sourceSpec is ChangesetSpec)
            {
                result.srcCsetId = GetChangesetInfo((ChangesetSpec)sourceSpec, resolver).ChangesetId;
            }
            else if (sourceSpec is MarkerSpec)
            {
                result.srcCsetId = GetMarkerInfo((MarkerSpec)sourceSpec, resolver).Changeset;
            }
            else if (sourceSpec is ShelveSpec)
            {
                result.srcCsetId = GetShelveInfo((ShelveSpec)sourceSpec, resolver).ChangesetId;
            }
            else
            {
                BranchInfo brInfo = GetBranchInfo((BranchSpec)sourceSpec, resolver);
                // A branch source merges from the branch's changeset as recorded in
                // BranchInfo.Changeset.
                result.srcCsetId = brInfo.Changeset;

                if (!cherryPicking)
                    return;

                // Cherry-picking a branch becomes an interval merge. Its lower bound replaces any
                // ancestor set earlier: the branch's parent changeset, or the branch's first
                // changeset when no parent is returned.
                result.mergeOptions |= MergeOptions.Interval;
                ChangesetInfo parentCset = CmConnection.Get().GetItemHandler(result.repInfo.Server)
                    .GetParentChangesetForBranch(result.repInfo.Id, brInfo.Id);

                if (parentCset == null)
                {
                    parentCset = CmConnection.Get().GetItemHandler(result.repInfo.Server)
                        .GetFirstChangesetOnBranch(result.repInfo.Id, brInfo.Id);
                }

                result.ancestorCsetId = parentCset.ChangesetId;
            }
        }

        static void FillDestination(
            RepObjectSpec destinationSpec,
            SpecResolver resolver,
            MergeSource result)
        {
            // With no destination, dstCsetId and dstBrId are left as they are.
            if (destinationSpec == null)
                return;

            if (destinationSpec is ChangesetSpec)
            {
                result.dstCsetId = GetChangesetInfo((ChangesetSpec)destinationSpec, resolver).ChangesetId;
            }
            else if (destinationSpec is BranchSpec)
            {
                BranchInfo brInfo = GetBranchInfo((BranchSpec)destinationSpec, resolver);
                result.dstCsetId = brInfo.Changeset;
                // Only a branch destination records a branch id.
                result.dstBrId = brInfo.Id;
            }
            else
                throw new CmClientException("INVALID_MERGE_DST_SPEC");
        }

        static ChangesetInfo GetChangesetInfo(ChangesetSpec spec, SpecResolver resolver)
        {
            ChangesetInfo cs = resolver.ResolveChangesetSpec(spec);

            if (cs == null)
                throw new CmException(
                    "CS_NOT_FOUND", new object[] { spec.csNumber });

            return cs;
        }

        static ChangesetInfo GetShelveInfo(ShelveSpec spec, SpecResolver resolver)
        {
            ChangesetInfo shelve = resolver.ResolveShelveSpec(spec);

            if (shelve == null)
                throw new CmException(
                    "SHELVE_DOESNTEXIST", new object[] { spec.shNumber });

            return shelve;
        }

        static MarkerInfo GetMarkerInfo(MarkerSpec spec, SpecResolver resolver)
        {
            MarkerInfo label = resolver.GetObjectInfoFromSpec(spec) as MarkerInfo;

            if (label == null)
                throw new CmException(
                    "LB_NOT_FOUND", new object[] { spec.markerName });

            return label;
        }

        static BranchInfo GetBranchInfo(BranchSpec spec, SpecResolver resolver)
        {
            BranchInfo brInfo = resolver.ResolveBranchSpec(spec);

            if (brInfo == null)
                throw new CmException(
                    "BR_NOT_FOUND", new object[] { spec.brName });

            return brInfo;
        }

        static MergeOptions GetMergeOptions(MergeParameters mergeParameters)
        {
            // The strategy flag seeds the set and each switch adds its own flag. For example,
            // CherryPicking alone with a strategy other than Manual or Weight gives Recursive |
            // Cherrypick, with no Merge flag.
            MergeOptions mergeOptions = GetStrategy(mergeParameters);

            if (mergeParameters.Interval)
                mergeOptions |= MergeOptions.Interval;

            if (mergeParameters.CherryPicking)
                mergeOptions |= MergeOptions.Cherrypick;

            if (mergeParameters.Forced)
                mergeOptions |= MergeOptions.Forced;

            if (mergeParameters.Subtractive)
                mergeOptions |= MergeOptions.Subtractive;

            // The Merge flag is added only when cherry-pick, subtractive and interval are all off.
            if (IsRegularMerge(mergeParameters))
                mergeOptions |= MergeOptions.Merge;

            if (mergeParameters.CreateShelve)
                mergeOptions |= MergeOptions.CreateShelve;

            if (mergeParameters.EnsureNoDstChanges)
                mergeOptions |= MergeOptions.EnsureNoDstChanges;

            return mergeOptions;
        }

        static MergeOptions GetStrategy(MergeParameters mergeParameters)
        {
            if (mergeParameters.Strategy == MergeStrategy.Manual)
                return MergeOptions.Manual;

            if (mergeParameters.Strategy == MergeStrategy.Weight)
                return MergeOptions.Weight;

            // Any strategy other than Manual and Weight maps to Recursive.
            return MergeOptions.Recursive;
        }

        static bool IsRegularMerge(MergeParameters mergeParameters)
        {
            return !mergeParameters.CherryPicking &&
                   !mergeParameters.Subtractive &&
                   !mergeParameters.Interval;
        }
    }
}
