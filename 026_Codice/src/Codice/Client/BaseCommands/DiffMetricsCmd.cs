/*
 * Reports how many differences of each kind separate two files, printed through a format string.
 * DiffMetricsCmd validates options and reads the two specs; DiffMetricsCmdImpl turns each spec
 * into a local file path, downloading a revision to a temporary file when the spec names one, then
 * runs a text diff and tallies its entries.
 */
using System.Text;

using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class DiffMetricsCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_DIFFMETRICS");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_DIFFMETRICS");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_DIFFMETRICS");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] availableParams = {
                "--format", "--ignore", "--comparisonmethod", "--encoding" };

            string error;
            if (!CheckCommandOptions.Check(cla, availableParams, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            string format = cla["--format"];
            // Format placeholders 0, 1 and 2 map to changed, added and deleted, matching the
            // string.Format call below.
            format = FormatString.GetInfoFormatString(format,
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DefaultFormatDiffmetrics),
                0, 1, 2);

            // Both file specs are positional and required; a missing one prints usage and returns
            // 1.
            string filespec1 = cla.ReadArgument();
            if (filespec1 == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            string filespec2 = cla.ReadArgument();
            if (filespec2 == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            DiffMetricsCmdImpl cmd = new DiffMetricsCmdImpl(this);
            // --comparisonmethod takes precedence; --ignore is read only when it is absent.
            string comparisonMethodString = cla["--comparisonmethod"];
            if (comparisonMethodString == null)
                comparisonMethodString = cla["--ignore"];

            ComparisonMethodTypes comparisonMethod;
            ComparisonMethod.TryGetTypeFromString(comparisonMethodString, out comparisonMethod);

            // One encoding, taken from --encoding, is passed for both files.
            DiffMetricsData data = cmd.ObtainDiffMetricsFromSpecs(
                filespec1, filespec2, comparisonMethod, EncodingManager.GetEncodingFromType(cla["--encoding"]));
            if (data == null)
                return 1;

            notifier.NotifyMessage(
                string.Format(format, data.Changed, data.Added, data.Deleted));

            return 0;
        }
    }

    public class DiffMetricsCmdImpl : CmdImpl
    {
        public DiffMetricsCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Both specs are resolved before diffing, each independently as either a revision spec or
        /// a local path; problems resolving a spec surface as exceptions from ObtainFile.
        /// </summary>
        public DiffMetricsData ObtainDiffMetricsFromSpecs(
            string filespec1, string filespec2,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding)
        {
            string fileName1 = ObtainFile(filespec1);
            string fileName2 = ObtainFile(filespec2);

            return ObtainDiffMetricsFromFiles(
                fileName1, fileName2, comparisonMethod, encoding);
        }

        /// <summary>
        /// Counts one per difference entry, not per line: Added entries raise Added, Removed raise
        /// Deleted and Replaced raise Changed, and any other type is ignored. Two added entries and
        /// one replaced give Changed 1, Added 2, Deleted 0. A null or empty collection gives all
        /// zeros.
        /// </summary>
        public static DiffMetricsData ObtainDiffMetricsFromFiles(
            string fileName1, string fileName2,
            ComparisonMethodTypes comparisonMethod,
            Encoding encoding)
        {
            DiffCollection differences = FileDiff.CalculateTextDifferences(
                fileName1, fileName2, comparisonMethod, encoding);

            DiffMetricsData data = new DiffMetricsData();
            if (differences == null || differences.Count == 0)
                return data;

            foreach (ItemDiff itemDiff in differences)
            {
                switch (itemDiff.DiffType)
                {
                    case DifferenceType.Added:
                        data.Added++;
                        break;
                    case DifferenceType.Removed:
                        data.Deleted++;
                        break;
                    case DifferenceType.Replaced:
                        data.Changed++;
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// A spec containing # is treated as a repository revision spec and downloaded to a new
        /// temporary file whose path is returned; anything else is taken as a local path, which
        /// must not be a directory.
        /// </summary>
        string ObtainFile(string filespec)
        {
            if (filespec.IndexOf("#") > -1)
            {
                SpecGenerator specGenerator = new SpecGenerator();
                BaseRevSpec spec = specGenerator.GenRevSpec(false, filespec);
                if (spec == null)
                {
                    specGenerator.ExceptIncorrectSpec(filespec);
                }

                string tmpFilePath;
                // A path-based spec keeps the extension of its path for the temporary file; other
                // spec kinds get "diff".
                if (spec is PathUserRevSpec pathUserRevSpec)
                    tmpFilePath = BaseServices.GetTmpFilePathWithExtension(
                        System.IO.Path.GetExtension(pathUserRevSpec.path));
                else
                    tmpFilePath = BaseServices.GetTmpFilePathWithExtension("diff");

                SpecResolver specResolver = new SpecResolver();
                // Resolves the spec to its server object; a null result means the revision does
                // not exist.
                ObjectInfo objectInfo = specResolver.GetObjectInfoFromSpec(spec);
                if (objectInfo == null)
                {
                    throw new CmException("REVISION_CANT_BE_FOUND", filespec);
                }

                FileDownloader fileDownloader = new FileDownloader();
                // The item handler for the spec's server supplies the revision data written to
                // tmpFilePath.
                fileDownloader.Download(CmConnection.Get().GetItemHandler(spec.repSpec.Server),
                    spec.repSpec, objectInfo as RevisionInfo, tmpFilePath);
                fileDownloader.DownloadAll();

                // An empty downloaded list means no data reached the temporary file, so the
                // command fails instead of diffing a missing file.
                if (fileDownloader.GetDownloadedFiles() == null || 
                    fileDownloader.GetDownloadedFiles().Count == 0)
                    throw new CmClientException("REVDATANOTFOUND_FOR_SPEC");

                return tmpFilePath;
            }

            if (System.IO.Directory.Exists(filespec))
            {
                throw new CmClientException("DMNOTAVAILABLE_WITH_DIR");
            }

            // Non-revision specs are passed through unchanged as file paths.
            return filespec;
        }
    }
}
