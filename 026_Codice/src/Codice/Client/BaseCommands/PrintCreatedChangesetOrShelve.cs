/*
 * Reports what a check-in created by flattening a check-in tree into one string and passing it to
 * the command notifier. Each node's id comes from the printObject callback, gets its mount spec
 * appended, and is followed by a separator. The separator is a comma for machine-readable output
 * and a newline otherwise. Nodes are visited parent first, then children in order, and every entry
 * including the last ends with the separator.
 */
using System;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.GameUI.Checkin;
using Codice.Client.BaseCommands.CheckIn;

namespace Codice.Client.BaseCommands
{
    internal static class PrintCreatedChangesetOrShelve
    {
        internal static void Print(
            CheckinTree ciTree,
            BaseCommandsLocalization.Name localizationCreatedMessage,
            string rawKey,
            Func<CheckinTree, string> printObject,
            bool mbMachineReadable,
            ICmdNotifier cmdNotifier)
        {
            StringBuilder sb = new StringBuilder();
            // With nodes a and b, machine-readable mode builds roughly "a,b,", and human mode puts
            // each on its own line.
            string eol = mbMachineReadable ?
                MACHINE_READABLE_CHANGESET_SEPARATOR : HUMAN_READABLE_CHANGESET_SEPARATOR;

            AppendCreatedChangesetInformation(ciTree, eol, printObject, sb);

            string createdChangesetInfo = sb.ToString();

            // The text is sent in two forms: formatted into the localized message for display, and
            // raw under rawKey.
            cmdNotifier.NotifyRawMessage(
                string.Format(
                    BaseCommandsLocalization.GetString(localizationCreatedMessage),
                    createdChangesetInfo),
                rawKey,
                createdChangesetInfo);
        }

        static void AppendCreatedChangesetInformation(
            CheckinTree ciTree,
            string separator,
            Func<CheckinTree, string> printObject,
            StringBuilder sb)
        {
            string printObjectId = printObject(ciTree);

            sb.AppendFormat(
                    "{0}{1}",
                    ChangesetMountSpec.AppendMountSpec(printObjectId, ciTree.Mount),
                    separator);

            // Leaves end the recursion here; each child's subtree is written fully before its next
            // sibling.
            if (!ciTree.HasChildren)
                return;

            foreach (CheckinTree child in ciTree.Children)
                AppendCreatedChangesetInformation(child, separator, printObject, sb);
        }

        static readonly string MACHINE_READABLE_CHANGESET_SEPARATOR = ",";
        static readonly string HUMAN_READABLE_CHANGESET_SEPARATOR = Environment.NewLine;
    }
}
