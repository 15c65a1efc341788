/*
 * Turns textual specs for branches, labels, shelves and changesets into resolved info objects,
 * each paired with its repository info, for launching diff views. Each Build method parses its
 * spec with a SpecGenerator, logging and swallowing parse exceptions. It then throws
 * CmException("INCORRECT_SPEC") when the parse gave nothing or a spec of the wrong kind. It next
 * resolves the objects through the injected object and repository resolvers, and most methods
 * throw DOES_NOT_EXIST with the offending spec when something is missing. The nested result
 * classes are plain field holders filled by these methods.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace PlasticGui
{
    public class LaunchDiffParameters
    {
        /// <summary>
        /// Result of ForBranchSpec: the resolved branch and the repository it lives in.
        /// </summary>
        public class BranchDiff
        {
            public BranchInfo BranchInfo;
            public RepositoryInfo RepInfo;
        }

        /// <summary>
        /// Shared result of CsDiffFromLabelSpec, CsDiffFromShelveSpec and ForChangesetSpec, so
        /// label and shelve diffs end up shown as a single-changeset diff.
        /// </summary>
        public class ChangesetDiff
        {
            public ChangesetInfo ChangesetInfo;
            public RepositoryInfo RepInfo;
        }

        /// <summary>
        /// RepInfo is resolved from the source spec only; the two changesets were checked to share
        /// a RepId whenever both resolved.
        /// </summary>
        public class TwoChangesetsDiff
        {
            public ChangesetInfo SourceChangesetInfo;
            public ChangesetInfo DestinationChangesetInfo;
            public RepositoryInfo RepInfo;
        }

        /// <summary>
        /// Same shape as TwoChangesetsDiff, but for labels, whose MarkerInfo carries its own RepId.
        /// </summary>
        public class TwoLabelsDiff
        {
            public MarkerInfo SourceLabelInfo;
            public MarkerInfo DestinationLabelInfo;
            public RepositoryInfo RepInfo;
        }

        /// <summary>
        /// Shared by every Build method; it only records parse failures, because resolver failures
        /// propagate to the caller.
        /// </summary>
        private static readonly ILog mLog = LogManager.GetLogger("StartupParameters");

        public class Build
        {
            /// <summary>
            /// The "as BranchSpec" cast makes a well-formed spec of another kind, such as a
            /// changeset spec, come out null, so it gets the same INCORRECT_SPEC error as
            /// unparsable text.
            /// </summary>
            public static BranchDiff ForBranchSpec(string fullBrSpec,
                IRepositorySpecResolver repSpecResolver,
                IObjectSpecResolver objSpecResolver)
            {
                SpecGenerator specGenerator = new SpecGenerator();

                BranchSpec branchSpec = null;

                try
                {
                    branchSpec = specGenerator.GetObjectSpec(fullBrSpec)
                        as BranchSpec;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve branch spec {0}: {1}",
                        fullBrSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                if (branchSpec == null)
                    throw new CmException("INCORRECT_SPEC");

                // Repository and branch are resolved before either is checked, so a missing
                // repository or a missing branch both surface as one DOES_NOT_EXIST carrying the
                // full spec.
                RepositoryInfo repInfo = repSpecResolver.GetRepInfo(
                    branchSpec.repSpec);

                BranchInfo branchInfo = objSpecResolver.GetObjectInfoFromSpec(
                    branchSpec) as BranchInfo;

                if (branchInfo == null || repInfo == null)
                    throw new CmException("DOES_NOT_EXIST", fullBrSpec);

                return new BranchDiff()
                {
                    BranchInfo = branchInfo,
                    RepInfo = repInfo,
                };
            }

            /// <summary>
            /// Resolves the label first and then the changeset it points to, in the label's own
            /// repository.
            /// </summary>
            public static ChangesetDiff CsDiffFromLabelSpec(
                string fullLabelSpec,
                IRepositorySpecResolver repSpecResolver,
                IObjectSpecResolver objSpecResolver)
            {
                SpecGenerator specGenerator = new SpecGenerator();

                MarkerSpec markerSpec = null;
                try
                {
                    markerSpec = specGenerator.GetObjectSpec(fullLabelSpec)
                        as MarkerSpec;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve label spec {0}: {1}",
                        fullLabelSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                if (markerSpec == null)
                    throw new CmException("INCORRECT_SPEC");

                MarkerInfo markerInfo = objSpecResolver.GetObjectInfoFromSpec(
                    markerSpec) as MarkerInfo;

                if (markerInfo == null)
                    throw new CmException("DOES_NOT_EXIST", fullLabelSpec);

                // Builds the changeset spec by hand from the label's data; a label on changeset
                // 120 becomes csNumber 120 with the label's repSpec.
                ChangesetSpec csSpec = new ChangesetSpec();
                csSpec.csNumber = markerInfo.Changeset;
                csSpec.repSpec = markerSpec.repSpec;

                ChangesetInfo csInfo = objSpecResolver.GetObjectInfoFromSpec(
                    csSpec) as ChangesetInfo;
                RepositoryInfo repInfo = repSpecResolver.GetRepInfo(
                    csSpec.repSpec);

                return new ChangesetDiff()
                {
                    ChangesetInfo = csInfo,
                    RepInfo = repInfo,
                };
            }

            /// <summary>
            /// Parses with GenShelveSpec rather than GetObjectSpec, so no type cast is involved; a
            /// null result still means INCORRECT_SPEC.
            /// </summary>
            public static ChangesetDiff CsDiffFromShelveSpec(
                string fullShelveSpec,
                IRepositorySpecResolver repSpecResolver,
                IObjectSpecResolver objSpecResolver)
            {
                SpecGenerator specGenerator = new SpecGenerator();

                ShelveSpec shelveSpec = null;
                try
                {
                    shelveSpec = specGenerator.GenShelveSpec(false, fullShelveSpec);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve label spec {0}: {1}",
                        fullShelveSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                if (shelveSpec == null)
                    throw new CmException("INCORRECT_SPEC");

                ChangesetSpec csSpec = new ChangesetSpec();
                // The shelve is looked up as a changeset with the negated shelve number, so shelve
                // 7 is resolved as changeset -7 in the shelve's repository.
                csSpec.csNumber = -shelveSpec.shNumber;
                csSpec.repSpec = shelveSpec.repSpec;

                ChangesetInfo csInfo = objSpecResolver.GetObjectInfoFromSpec(
                    csSpec) as ChangesetInfo;
                RepositoryInfo repInfo = repSpecResolver.GetRepInfo(
                    csSpec.repSpec);

                if (csInfo == null || repInfo == null)
                    throw new CmException("DOES_NOT_EXIST", fullShelveSpec);

                return new ChangesetDiff()
                {
                    ChangesetInfo = csInfo,
                    RepInfo = repInfo,
                };
            }

            /// <summary>
            /// Same flow as ForBranchSpec, but a changeset spec is needed, and the changeset is
            /// resolved before the repository.
            /// </summary>
            public static ChangesetDiff ForChangesetSpec(string fullCsSpec,
                IRepositorySpecResolver repSpecResolver,
                IObjectSpecResolver objSpecResolver)
            {
                SpecGenerator specGenerator = new SpecGenerator();

                ChangesetSpec csSpec = null;

                try
                {
                    csSpec = specGenerator.GetObjectSpec(fullCsSpec)
                        as ChangesetSpec;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve branch spec {0}: {1}",
                        fullCsSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                if (csSpec == null)
                    throw new CmException("INCORRECT_SPEC");

                ChangesetInfo csInfo = objSpecResolver.GetObjectInfoFromSpec(
                    csSpec) as ChangesetInfo;
                RepositoryInfo repInfo = repSpecResolver.GetRepInfo(
                    csSpec.repSpec);

                if (csInfo == null || repInfo == null)
                    throw new CmException("DOES_NOT_EXIST", fullCsSpec);

                return new ChangesetDiff()
                {
                    ChangesetInfo = csInfo,
                    RepInfo = repInfo,
                };
            }

            /// <summary>
            /// Takes the object resolver before the repository resolver, the reverse of the
            /// single-spec methods. Each spec is parsed in its own try, so both parse failures are
            /// logged before the single INCORRECT_SPEC is thrown.
            /// </summary>
            public static TwoChangesetsDiff ForTwoChangesetsSpecs(
                string sourceFullSpec,
                string dstFullSpec,
                IObjectSpecResolver objSpecResolver,
                IRepositorySpecResolver repSpecResolver)
            {
                SpecGenerator specGenerator = new SpecGenerator();

                ChangesetSpec sourceChSpec = null;
                ChangesetSpec dstChSpec = null;

                try
                {
                    sourceChSpec = specGenerator.GetObjectSpec(sourceFullSpec)
                        as ChangesetSpec;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve branch spec {0}: {1}",
                        sourceFullSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                try
                {
                    dstChSpec = specGenerator.GetObjectSpec(dstFullSpec)
                        as ChangesetSpec;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve branch spec {0}: {1}",
                        dstFullSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                if (sourceChSpec == null || dstChSpec == null)
                    throw new CmException("INCORRECT_SPEC");

                ChangesetInfo sourceCsInfo = objSpecResolver.GetObjectInfoFromSpec(
                    sourceChSpec) as ChangesetInfo;
                ChangesetInfo dstCsInfo = objSpecResolver.GetObjectInfoFromSpec(
                    dstChSpec) as ChangesetInfo;

                // This check runs only when both changesets resolved, and it comes before any
                // repository lookup. Two changesets from different repositories therefore raise
                // DIFFERENT_REPOSITORY_CS_SPECS, not DOES_NOT_EXIST.
                if (sourceCsInfo != null && dstCsInfo != null &&
                    !sourceCsInfo.RepId.Equals(dstCsInfo.RepId))
                    throw new CmClientException("DIFFERENT_REPOSITORY_CS_SPECS");

                // Only the source spec's repository is fetched; the destination's is not resolved
                // separately.
                RepositoryInfo repInfo = repSpecResolver.GetRepInfo(
                    sourceChSpec.repSpec);

                // The source is checked first, so when both changesets are missing the error names
                // sourceFullSpec.
                if (sourceCsInfo == null || repInfo == null)
                    throw new CmException("DOES_NOT_EXIST", sourceFullSpec);

                if (dstCsInfo == null || repInfo == null)
                    throw new CmException("DOES_NOT_EXIST", dstFullSpec);

                return new TwoChangesetsDiff()
                {
                    SourceChangesetInfo = sourceCsInfo,
                    DestinationChangesetInfo = dstCsInfo,
                    RepInfo = repInfo,
                };
            }

            /// <summary>
            /// Mirrors ForTwoChangesetsSpecs step for step with MarkerSpec and MarkerInfo, and
            /// reuses the DIFFERENT_REPOSITORY_CS_SPECS key for labels from different repositories.
            /// </summary>
            public static TwoLabelsDiff ForTwoLabelSpecs(
                string sourceFullSpec,
                string dstFullSpec,
                IObjectSpecResolver objSpecResolver,
                IRepositorySpecResolver repSpecResolver)
            {
                SpecGenerator specGenerator = new SpecGenerator();

                MarkerSpec sourceLabelSpec = null;
                MarkerSpec dstLabelSpec = null;

                try
                {
                    sourceLabelSpec = specGenerator.GetObjectSpec(sourceFullSpec)
                        as MarkerSpec;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve marker spec {0}: {1}",
                        sourceFullSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                try
                {
                    dstLabelSpec = specGenerator.GetObjectSpec(dstFullSpec)
                        as MarkerSpec;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Cannot resolve marker spec {0}: {1}",
                        dstFullSpec, ex.Message);
                    mLog.DebugFormat(ex.StackTrace);
                }

                if (sourceLabelSpec == null || dstLabelSpec == null)
                    throw new CmException("INCORRECT_SPEC");

                MarkerInfo sourceMarkInfo = objSpecResolver.GetObjectInfoFromSpec(
                    sourceLabelSpec) as MarkerInfo;
                MarkerInfo dstMarkInfo = objSpecResolver.GetObjectInfoFromSpec(
                    dstLabelSpec) as MarkerInfo;

                if (sourceMarkInfo != null && dstMarkInfo != null &&
                    !sourceMarkInfo.RepId.Equals(dstMarkInfo.RepId))
                    throw new CmClientException(
                        "DIFFERENT_REPOSITORY_CS_SPECS");

                RepositoryInfo repInfo = repSpecResolver.GetRepInfo(
                    sourceLabelSpec.repSpec);

                if (sourceMarkInfo == null || repInfo == null)
                    throw new CmException("DOES_NOT_EXIST", sourceFullSpec);

                if (dstMarkInfo == null || repInfo == null)
                    throw new CmException("DOES_NOT_EXIST", dstFullSpec);

                return new TwoLabelsDiff()
                {
                    SourceLabelInfo = sourceMarkInfo,
                    DestinationLabelInfo = dstMarkInfo,
                    RepInfo = repInfo,
                };
            }
        }
    }
}
