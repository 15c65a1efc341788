/*
 * Prints the header lines of a workspace status: which branch, changeset, shelve or head the
 * workspace is on and in which repository and server. Print picks one of three layouts: the
 * repository head only, a single compact "new header" line built from the first workspace status
 * and the workspace configuration, or the older form that writes one line per workspace status and
 * then one configuration line. Every line goes through the notifier as a formatted string followed
 * by the STATUS key and the same fields as separate values. Negative changeset numbers below -1
 * are shown as shelves with their sign dropped.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    internal static class PrintStatusHeader
    {
        /// <summary>
        /// Head-only output wins over every other setting; the new-header flag then only chooses
        /// the head line's format.
        /// </summary>
        internal static void Print(
            WorkspaceStatusOutput output,
            WorkspaceStatusPrinterParams printerParams,
            Commands.ICmdNotifier notifier)
        {
            if (output.PrintHeadOnly)
            {
                PrintRepoHead(
                    output.HeadWorkspaceStatus, printerParams.NewHeader, notifier);
                return;
            }

            if (printerParams.NewHeader)
            {
                // The new header needs both the status list and the configuration; if either is
                // null nothing is printed at all, unlike the older layout below.
                if (output.WorkspaceStatusList == null)
                    return;

                if (output.WorkspaceConfiguration == null)
                    return;

                PrintNewWorkspaceStatus(
                    output.WorkspaceStatusList,
                    output.WorkspaceConfiguration,
                    output.HeadWorkspaceStatus,
                    notifier);

                return;
            }

            // Older layout: the status lines and the configuration line are printed independently,
            // so either may appear without the other.
            if (output.WorkspaceStatusList != null)
                PrintWorkspaceStatus(
                    output.WorkspaceStatusList, notifier);

            if (output.WorkspaceConfiguration != null)
                PrintWorkspaceConfiguration(
                    output.WorkspaceConfiguration, notifier);
        }

        /// <summary>
        /// Writes one line per workspace status, for example changeset 10 in repository r on server
        /// s gives "cs:10@rep:r@repserver:s". The separate value after the key is the bare number,
        /// without its prefix.
        /// </summary>
        static void PrintWorkspaceStatus(
            IList<WorkspaceStatus> list,
            Commands.ICmdNotifier notifier)
        {
            string objectPrefix = string.Empty;
            long objectNumber = -1;

            foreach (WorkspaceStatus status in list)
            {
                objectPrefix = GetObjectPrefix(status.Changeset);
                objectNumber = GetObjectNumber(status.Changeset);

                notifier.NotifyRawMessage(
                    string.Format(
                        WORKSPACE_STATUS_RAW_FMT,
                        objectPrefix,
                        objectNumber,
                        status.RepSpec.Name,
                        status.RepSpec.Server),
                    STATUS_KEY,
                    objectNumber,
                    status.RepSpec.Name,
                    status.RepSpec.Server);
            }
        }

        /// <summary>
        /// Builds the single compact header line, choosing the format by the configuration's spec
        /// prefix: branch, changeset, shelve, or any other prefix.
        /// </summary>
        static void PrintNewWorkspaceStatus(
            IList<WorkspaceStatus> list,
            WorkspaceConfiguration configuration,
            WorkspaceStatus headStatus,
            Commands.ICmdNotifier notifier)
        {
            // Only the first workspace status is used, so the list must hold at least one entry.
            WorkspaceStatus status = list[0];

            string headMessage = HEAD;
            // When the head changeset differs from the workspace changeset the suffix names it,
            // for example "head:12" instead of plain "head".
            if (headStatus.Changeset != status.Changeset)
                headMessage = string.Format(HEAD_CS_SAME_LINE, headStatus.Changeset);

            // The branch format leaves out the spec prefix and shows the changeset apart, for
            // example "/main@r@s (cs:10 - head)".
            if (configuration.SpecPrefix == BRANCH_PREFIX)
            {
                notifier.NotifyRawMessage(
                    string.Format(
                        UNITY_BRANCH_STATUS_RAW_FMT,
                        configuration.WorkingObject,
                        status.RepSpec.Name,
                        status.RepSpec.Server,
                        status.Changeset, headMessage),
                    STATUS_KEY,
                    configuration.WorkingObject,
                    status.RepSpec.Name,
                    status.RepSpec.Server,
                    status.Changeset);

                return;
            }

            // For a changeset spec the line reads like "cs:10@r@s (head)"; the spec prefix and
            // working object are joined into one separate value.
            if (configuration.SpecPrefix == CHANGESET_PREFIX)
            {
                notifier.NotifyRawMessage(
                    string.Format(
                        UNITY_CHANGESET_STATUS_RAW_FMT,
                        configuration.SpecPrefix,
                        configuration.WorkingObject,
                        status.RepSpec.Name,
                        status.RepSpec.Server, headMessage),
                    STATUS_KEY,
                    configuration.SpecPrefix + configuration.WorkingObject,
                    status.RepSpec.Name,
                    status.RepSpec.Server);

                return;
            }

            // A shelve line carries no head suffix, for example "sh:3@r@s".
            if (configuration.SpecPrefix == SHELVE_PREFIX)
            {
                notifier.NotifyRawMessage(
                    string.Format(
                        UNITY_SHELVE_STATUS_RAW_FMT,
                        configuration.SpecPrefix,
                        configuration.WorkingObject,
                        status.RepSpec.Name,
                        status.RepSpec.Server),
                    STATUS_KEY,
                    configuration.SpecPrefix + configuration.WorkingObject,
                    status.RepSpec.Name,
                    status.RepSpec.Server);

                return;
            }

            // Any other prefix shows both the working object and the changeset, for example
            // "lb:x@r@s (cs:10 - head:12)".
            notifier.NotifyRawMessage(
                string.Format(
                    UNITY_STATUS_RAW_FMT,
                    configuration.SpecPrefix,
                    configuration.WorkingObject,
                    status.RepSpec.Name,
                    status.RepSpec.Server,
                    status.Changeset, headMessage),
                STATUS_KEY,
                configuration.SpecPrefix + configuration.WorkingObject,
                status.RepSpec.Name,
                status.RepSpec.Server,
                status.Changeset);
        }

        /// <summary>
        /// Prints the repository head; unlike the status list, the separate values joined after the
        /// key carry their prefixes, such as "cs:10", "rep:r" and "repserver:s".
        /// </summary>
        static void PrintRepoHead(
            WorkspaceStatus headStatus, bool newHeader, Commands.ICmdNotifier notifier)
        {
            string objectPrefix = GetObjectPrefix(headStatus.Changeset);
            long objectNumber = GetObjectNumber(headStatus.Changeset);

            // New-header form omits the rep: and repserver: prefixes, giving "cs:10@r@s".
            if (newHeader)
            {
                notifier.NotifyRawMessage(
                    string.Format(
                        UNITY_REPO_HEAD_RAW_FMT, 
                        objectPrefix,
                        objectNumber,
                        headStatus.RepSpec.Name,
                        headStatus.RepSpec.Server),
                    STATUS_KEY,
                    objectPrefix + objectNumber,
                    headStatus.RepSpec.Name,
                    headStatus.RepSpec.Server);

                return;
            }

            // Older form keeps the prefixes inside the line, giving "cs:10@rep:r@repserver:s".
            notifier.NotifyRawMessage(
                string.Format(
                    REPO_RAW_FMT,
                    objectPrefix,
                    objectNumber,
                    REP_PREFIX,
                    headStatus.RepSpec.Name,
                    REPSERVER_PREFIX,
                    headStatus.RepSpec.Server),
                STATUS_KEY,
                objectPrefix + objectNumber,
                REP_PREFIX + headStatus.RepSpec.Name,
                REPSERVER_PREFIX + headStatus.RepSpec.Server);
        }

        /// <summary>
        /// Writes "type object@repository" with no key, for example "branch /main@r".
        /// </summary>
        static void PrintWorkspaceConfiguration(
            WorkspaceConfiguration configuration, Commands.ICmdNotifier notifier)
        {
            notifier.NotifyRawMessage(string.Format("{0} {1}@{2}",
                configuration.WorkingType,
                configuration.WorkingObject,
                configuration.Repository));
        }

        /// <summary>
        /// Numbers from -1 upward count as changesets, so -1 still prints as "cs:-1"; anything
        /// lower is a shelve.
        /// </summary>
        static string GetObjectPrefix(long changeset)
        {
            return (changeset >= -1) ? CHANGESET_PREFIX : SHELVE_PREFIX;
        }

        /// <summary>
        /// Shelves are stored as negative numbers, so -5 becomes 5 and pairs with the "sh:" prefix.
        /// </summary>
        static long GetObjectNumber(long changeset)
        {
            return (changeset >= -1) ? changeset : -changeset;
        }

        const string STATUS_KEY = "STATUS";
        const string HEAD = "head";
        const string HEAD_CS_SAME_LINE = "head:{0}";
        const string BRANCH_PREFIX = "br:";
        const string CHANGESET_PREFIX = "cs:";
        const string SHELVE_PREFIX = "sh:";
        const string REP_PREFIX = "rep:";
        const string REPSERVER_PREFIX = "repserver:";

        /// <summary>
        /// Positional format strings; the argument order in each call above must match these
        /// placeholders.
        /// </summary>
        const string WORKSPACE_STATUS_RAW_FMT = "{0}{1}@rep:{2}@repserver:{3}";
        const string UNITY_BRANCH_STATUS_RAW_FMT = "{0}@{1}@{2} (cs:{3} - {4})";
        const string UNITY_CHANGESET_STATUS_RAW_FMT = "{0}{1}@{2}@{3} ({4})";
        const string UNITY_SHELVE_STATUS_RAW_FMT = "{0}{1}@{2}@{3}";
        const string UNITY_STATUS_RAW_FMT = "{0}{1}@{2}@{3} (cs:{4} - {5})";
        const string UNITY_REPO_HEAD_RAW_FMT = "{0}{1}@{2}@{3}";
        const string REPO_RAW_FMT = "{0}{1}@{2}{3}@{4}{5}";
    }
}
