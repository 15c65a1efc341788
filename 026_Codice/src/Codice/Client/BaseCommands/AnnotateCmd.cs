/*
 * Implements the annotate console command, which validates the options, reads one file argument,
 * resolves its revision and repository, and then asks AnnotateCmdImpl for annotation data per
 * line. That data is produced locally, or against the repository named by --repository when that
 * flag is present. The returned lines become ResultInfo rows, which are printed through the
 * notifier. Printing uses either the user's --format template, with its placeholder names
 * rewritten to positional indices, or a default three-column layout padded to the widest owner and
 * revision spec. AnnotateOptions gathers the flag values once, so the local and remote branches
 * read them from the same place.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

#pragma warning disable 0618

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Execute returns 0 on success and also when there is nothing to print. It returns 1 when an
    /// option is not supported or the file argument is missing.
    /// </summary>
    public class AnnotateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ANNOTATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ANNOTATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ANNOTATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] supportedCmds = new string[]
            {
                "--format",
                "--stats",
                "--ignore",
                "--comparisonmethod",
                "--encoding",
                "--repository",
                "--dateformat",
            };

            string incorrectOption;

            // A rejected option is reported by its text alone, without the usage message.
            if (!CheckCommandOptions.Check(cla, supportedCmds, out incorrectOption))
            {
                notifier.NotifyError(incorrectOption);
                return 1;
            }
            
            // Only the first positional argument is read, and any further arguments are left
            // unread.
            string file = cla.ReadArgument();

            if (String.IsNullOrEmpty(file))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            AnnotateCmdImpl annotateCmdImpl = new AnnotateCmdImpl(notifier);
            AnnotateOptions annotateOptions = new AnnotateOptions(cla);

            RepositorySpec repSpec;
            RevisionInfo fileRevInfo;

            // The same argument is passed as both inputs. It fills the revision info and the
            // repository spec, which both annotation paths below use.
            annotateCmdImpl.SolveAnnotateSpec(
                file, file, out fileRevInfo, out repSpec);

            List<AnnotateInfo> linesInfo;

            if (annotateOptions.IsRemoteAnnotation)
            {
                linesInfo = annotateCmdImpl.AnnotateOnServer(
                    annotateOptions.RemoteRepSpec, repSpec,
                    fileRevInfo, file,
                    annotateOptions.EnableStats,
                    annotateOptions.IgnoreMethod,
                    annotateOptions.EncodingMethod);
            }
            else
            {
                linesInfo = annotateCmdImpl.Annotate(
                    repSpec, fileRevInfo, file,
                    annotateOptions.EnableStats,
                    annotateOptions.IgnoreMethod,
                    annotateOptions.EncodingMethod);
            }

            // An empty or null result ends the command with success before any repository lookup
            // or output takes place.
            if (linesInfo == null ||
                linesInfo.Count == 0)
                return 0;

            string outputFormat = cla["--format"];
            string outputDateFormat = cla["--dateformat"];

            // The repository info supplies the server used for owner name lookups and the name and
            // server shown by the {rep} placeholder. Missing info is reported as an item that is
            // not in a workspace.
            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            if (repInfo == null)
            {
                throw new CmException("ITEM_ISNOT_IN_WK", file);
            }

            PrintResults(notifier, linesInfo,
                outputFormat, outputDateFormat, repInfo);

            return 0;
        }

        class AnnotateOptions
        {
            internal AnnotateOptions(CommandLineArguments cla)
            {
                // When both flags are given, --comparisonmethod takes precedence and --ignore is
                // not read.
                IgnoreMethod = cla["--comparisonmethod"];

                if (IgnoreMethod == null)
                    IgnoreMethod = cla["--ignore"];

                EncodingMethod = cla["--encoding"];

                // --stats and --repository act as presence flags, so any value given to --stats is
                // ignored.
                EnableStats = cla["--stats"] != null;

                RemoteRepSpec = cla["--repository"];
                IsRemoteAnnotation = cla["--repository"] != null;
            }

            internal string IgnoreMethod;
            internal string EncodingMethod;
            internal bool EnableStats;

            internal string RemoteRepSpec;
            internal bool IsRemoteAnnotation;
        }

        /// <summary>
        /// Builds one ResultInfo per annotated line first and prints them afterwards. This order is
        /// needed because the default layout's column widths are known only after every owner and
        /// revision spec has been seen.
        /// </summary>
        void PrintResults(
            ICmdNotifier notifier,
            IList linesInfo,
            string format,
            string dateFormat,
            RepositoryInfo repInfo)
        {
            BranchNameResolver branchNameResolver =
                new BranchNameResolver(repInfo);

            bool autoAdjustFormat = true;

            if (!String.IsNullOrEmpty(format))
            {
                // Only the opening "{name" is replaced, so any alignment or format suffix the user
                // writes stays attached to the new index. For example, "{owner,-10}{tab}{content}"
                // becomes "{0,-10}\t{2}".
                format = format.Replace("{tab}", "\t").Replace("{owner", "{0");
                format = format.Replace("{rev", "{1").Replace("{content", "{2");
                // The date placeholder becomes index 3, with the date format folded in when one is
                // available.
                format = format.Replace("{date", GetDateFormatParam(dateFormat));
                format = format.Replace("{comment", "{4").Replace("{changeset", "{5");
                format = format.Replace("{line", "{6").Replace("{id", "{7");
                format = format.Replace("{parentid", "{8").Replace("{rep", "{9");
                format = format.Replace("{branch", "{10").Replace("{ismergerev", "{11");
                autoAdjustFormat = false;
            }
            else
            {
                // Doubled braces survive the first String.Format at the end. For example, widths 5
                // and 12 turn this into "{0,-5} {1,-12} {2}".
                format = "{{0,-{0}}} {{1,-{1}}} {{2}}";
            }

            int max_owner_len = 0;
            int max_rev_len = 0;

            List<ResultInfo> results = new List<ResultInfo>(linesInfo.Count);

            int lineNumber = 1;

            foreach (AnnotateInfo lineInfo in linesInfo)
            {
                ResultInfo result = new ResultInfo();

                // Lines without a revision keep the empty ResultInfo defaults and print only their
                // content.
                if (lineInfo.Rev != null)
                {
                    result.Owner = UserInfo.Get().GetNameFromSeidOnServer(
                        repInfo.Server, lineInfo.Rev.Owner);

                    // A branch id of -1 yields an empty branch name instead of a lookup.
                    result.Branch = lineInfo.Rev.BranchId == -1 ?
                        String.Empty :
                        branchNameResolver.GetBranchName(lineInfo.Rev.BranchId);

                    // Changeset -1 is shown as "local". Otherwise the spec is branch#changeset, so
                    // branch "/main" at changeset 42 gives "/main#42".
                    result.RevSpec = lineInfo.Rev.Changeset == -1
                        ? "local" : String.Format("{0}#{1}",
                        result.Branch, lineInfo.Rev.Changeset);

                    result.Date = lineInfo.Rev.LocalTimeStamp;
                    result.Comment = lineInfo.Rev.Comment;
                    // Checked-out revisions report the changeset as "-1", whatever their Changeset
                    // value is.
                    result.Changeset = lineInfo.Rev.CheckedOut ?
                        "-1" : lineInfo.Rev.Changeset.ToString();
                    result.LineNumber = (lineNumber++).ToString();
                    result.Id = lineInfo.Rev.Id;
                    result.ParentId = lineInfo.Rev.ParentId;
                    result.RepSpec = String.Format("rep:{0}@{1}",
                        repInfo.Name, repInfo.Server);
                    result.IsMergeRev = lineInfo.IsMergeDstRev ?
                        BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.Yes) :
                        BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.No);

                    // Widths are tracked only for the default layout, because a user format sets
                    // its own alignment.
                    if (autoAdjustFormat)
                    {
                        max_owner_len = Math.Max(max_owner_len, result.Owner.Length);
                        max_rev_len = Math.Max(max_rev_len, result.RevSpec.Length);
                    }
                }

                // Trailing CR and LF are trimmed so that each notified message does not add an
                // extra line break.
                result.Content = lineInfo.Content.TrimEnd(new Char[] { '\r', '\n' });

                results.Add(result);
            }

            // Fills the column widths into the default template, which turns it into the real
            // per-line format.
            if (autoAdjustFormat)
                format = String.Format(format, max_owner_len, max_rev_len);

            foreach (ResultInfo result in results)
            {
                notifier.NotifyMessage(
                    String.Format(format,
                    result.Owner,
                    result.RevSpec,
                    result.Content,
                    result.Date,
                    result.Comment,
                    result.Changeset,
                    result.LineNumber,
                    result.Id,
                    result.ParentId,
                    result.RepSpec,
                    result.Branch,
                    result.IsMergeRev));
            }
        }

        /// <summary>
        /// Returns an unclosed "{3" fragment, and the user's own closing brace completes it. A date
        /// format of "dd/MM" gives "{3:dd/MM". The client configuration is used when no format is
        /// passed, and plain "{3" is returned when neither source has one.
        /// </summary>
        string GetDateFormatParam(string dateFormat)
        {
            string format = "{3";

            if (String.IsNullOrEmpty(dateFormat))
                dateFormat = ClientConfig.Get().GetClientConfigData().OutputDateFormat;

            if (String.IsNullOrEmpty(dateFormat))
                return format;

            return String.Format("{0}:{1}",
                format, dateFormat);
        }

        /// <summary>
        /// The defaults let rows without a revision be formatted with empty text, a date of
        /// DateTime.MinValue and ids of -1.
        /// </summary>
        class ResultInfo
        {
            internal string Owner = String.Empty;
            internal string RevSpec = String.Empty;
            internal string Content = String.Empty;
            internal DateTime Date = DateTime.MinValue;
            internal string Comment = String.Empty;
            internal string Changeset = String.Empty;

            internal string Branch = String.Empty;
            internal string LineNumber = String.Empty;
            internal long Id = -1;
            internal long ParentId = -1;
            internal string RepSpec = String.Empty;
            internal string IsMergeRev = String.Empty;
        }
    }
}
