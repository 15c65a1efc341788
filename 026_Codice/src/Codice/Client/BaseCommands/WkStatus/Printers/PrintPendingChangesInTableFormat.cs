/*
 * Prints one group as an aligned table. Rows are first turned into StatusChangeInfo records. Then
 * the numbers inside the size and date strings are padded so they line up, and column widths are
 * taken from the longest header or cell. Finally the group title, the header line, a blank line
 * and the rows are written. Padding must come before the width pass, because it lengthens cells.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    public static class PrintPendingChangesInTableFormat
    {
        internal static void PrintTable(
            IPrintablePendingChangesGroup printableGroup,
            string wkPath,
            ICmdNotifier notifier,
            WorkspaceStatusPrinterParams printerParams,
            ChangesMergesSearcher mergesSearcher,
            ChangeTypes groupAllowedTypes
        )
        {
            List<StatusChangeInfo> statusChangeInfos = StatusChangeInfoFromChangeInfos.GetList(
                wkPath,
                printableGroup.GetChanges(),
                printerParams,
                mergesSearcher,
                groupAllowedTypes);

            // An empty group prints nothing, not even its title or headers.
            if (statusChangeInfos.Count == 0)
                return;

            FormatColumn.FormatSizeStringsForTable(statusChangeInfos);
            FormatColumn.FormatDateStringsForTable(statusChangeInfos);

            // The color is set on the console directly, not through the notifier, and is reset
            // right after the title, so the table itself uses default colors.
            Console.ForegroundColor = printableGroup.GetConsoleColor();
            notifier.NotifyRawMessage(printableGroup.GetShortGroupDescription());
            Console.ResetColor();

            // The row format is built once and reused for the header line and every row, which
            // keeps all columns aligned.
            string rowFormat = FormatRow.GetRowStringFormat(
                printableGroup.GetHeaders(),
                statusChangeInfos,
                printableGroup.GetFieldLengths());
            notifier.NotifyRawMessage(string.Format(
                rowFormat, printableGroup.GetHeaders()));
            notifier.NotifyRawMessage(string.Empty);

            foreach (StatusChangeInfo statusChangeInfo in statusChangeInfos)
            {
                PrintChangesTableRow(
                    printableGroup,
                    notifier,
                    rowFormat,
                    statusChangeInfo);
            }
        }

        static void PrintChangesTableRow(
            IPrintablePendingChangesGroup printableGroup,
            Codice.Client.Commands.ICmdNotifier notifier,
            string format,
            StatusChangeInfo statusChangeInfo)
        {
            // string.Format throws if the format has a placeholder index beyond the arguments
            // given, so each branch must pass as many values as the group has headers. Removed
            // rows pass type, size and path; moved rows pass similarity and the moved path in
            // place of the date and plain path.
            if (printableGroup is RemovedGroup)
            {
                notifier.NotifyRawMessage(string.Format(
                    format,
                    statusChangeInfo.TypeVerbose,
                    statusChangeInfo.PrintableSize,
                    statusChangeInfo.Path));
            }
            else if (printableGroup is MovedGroup)
            {
                notifier.NotifyRawMessage(string.Format(
                    format,
                    statusChangeInfo.TypeVerbose,
                    statusChangeInfo.PrintableSize,
                    statusChangeInfo.Similarity,
                    statusChangeInfo.PrintableMovedPath));
            }
            else
            {
                notifier.NotifyRawMessage(string.Format(
                    format,
                    statusChangeInfo.TypeVerbose,
                    statusChangeInfo.PrintableSize,
                    statusChangeInfo.PrintableLastModified,
                    statusChangeInfo.Path));
            }
        }

        public static class FormatRow
        {
            /// <summary>
            /// Builds a composite format such as "    {0,-7}    {1,-4}    " in which each column is
            /// left-aligned to its widest value. For example, headers "Status" and "Size" with a
            /// widest type text of 7 characters give widths 7 and 4.
            /// </summary>
            public static string GetRowStringFormat(
                IList<string> headers,
                IList<StatusChangeInfo> statusChangeInfos,
                IList<StatusChangeInfo.GetFieldLength> fieldLengths)
            {
                // Widths are paired with headers by index, so both lists must have the same
                // length.
                CmAssert.AssertAreEqual(
                    headers.Count, fieldLengths.Count, "Invalid header or field count");

                List<int> maxStringLengths = new List<int>();

                foreach (string header in headers)
                    maxStringLengths.Add(header.Length);

                foreach (StatusChangeInfo statusChangeInfo in statusChangeInfos)
                {
                    int fieldIndex = 0;

                    foreach (StatusChangeInfo.GetFieldLength fieldLength in fieldLengths)
                    {
                        int fieldStringLength = fieldLength(statusChangeInfo);

                        if (fieldStringLength > maxStringLengths[fieldIndex])
                            maxStringLengths[fieldIndex] = fieldStringLength;

                        fieldIndex++;
                    }
                }

                StringBuilder formatBuilder = new StringBuilder();
                formatBuilder.Append("    ");

                int i = 0;

                foreach (int maxStringLength in maxStringLengths)
                {
                    // Doubled braces produce literal braces. Every column, including the last, is
                    // followed by four spaces, and the line starts with four.
                    formatBuilder.AppendFormat("{{{0},-{1}}}    ", i++, maxStringLength);
                }

                return formatBuilder.ToString();
            }
        }

        /// <summary>
        /// Aligns the first number inside each size or date string across all rows by inserting
        /// spaces before it, so the end of every number sits at the same offset.
        /// </summary>
        public static class FormatColumn
        {
            /// <summary>
            /// Replaces PrintableSize on every record in place, so this must run before column
            /// widths are measured.
            /// </summary>
            public static void FormatSizeStringsForTable(
                IList<StatusChangeInfo> statusChangeInfos)
            {
                int startIndex;
                int endIndex;

                GetMaxNumberStartAndEnd(
                    statusChangeInfos,
                    delegate(StatusChangeInfo change) {
                        return change.PrintableSize;
                    },
                    out startIndex,
                    out endIndex);

                foreach (StatusChangeInfo statusChangeInfo in statusChangeInfos)
                {
                    statusChangeInfo.PrintableSize = GetFormattedString(
                        statusChangeInfo.PrintableSize, startIndex, endIndex);
                }
            }
            
            public static void FormatDateStringsForTable(
                IList<StatusChangeInfo> statusChangeInfos)
            {
                int maxStartIndex;
                int maxEndIndex;

                GetMaxNumberStartAndEnd(
                    statusChangeInfos,
                    delegate(StatusChangeInfo change)
                    {
                        return change.PrintableLastModified;
                    },
                    out maxStartIndex,
                    out maxEndIndex);

                foreach (StatusChangeInfo statusChangeInfo in statusChangeInfos)
                {
                    statusChangeInfo.PrintableLastModified = GetFormattedString(
                        statusChangeInfo.PrintableLastModified, maxStartIndex, maxEndIndex);
                }
            }

            /// <summary>
            /// Finds the first digit and the first space after it. A field with no digit yields -1
            /// for both, and a number with no following space yields an end of -1. For example, "12
            /// KB" gives start 0 and end 2.
            /// </summary>
            static void GetNumberStartAndEnd(string input, out int startIndex, out int endIndex)
            {
                startIndex = input.IndexOfAny("0123456789".ToCharArray());

                if (startIndex < 0)
                {
                    endIndex = -1;
                    return;
                }

                endIndex = input.IndexOf(' ', startIndex);
            }

            /// <summary>
            /// Takes the largest start and end over all non-empty fields, measured on trimmed text
            /// as GetFormattedString does, so both sides agree on offsets.
            /// </summary>
            static void GetMaxNumberStartAndEnd(
                IList<StatusChangeInfo> statusChangeInfos,
                StatusChangeInfo.GetField Field,
                out int startIndex,
                out int maxEndIndex)
            {
                startIndex = -1;
                maxEndIndex = -1;

                foreach (StatusChangeInfo statusChangeInfo in statusChangeInfos)
                {
                    if (string.IsNullOrEmpty(Field(statusChangeInfo)))
                        continue;

                    int tmpStartIndex;
                    int tmpEndIndex;

                    GetNumberStartAndEnd(
                        Field(statusChangeInfo).Trim(),
                        out tmpStartIndex,
                        out tmpEndIndex);

                    if (tmpStartIndex > startIndex)
                        startIndex = tmpStartIndex;

                    if (tmpEndIndex > maxEndIndex)
                        maxEndIndex = tmpEndIndex;
                }
            }

            /// <summary>
            /// Inserts maxEndIndex - endIndex spaces just before the number. For example, with "12
            /// KB" and "345 KB", maxEndIndex is 3. "12 KB" becomes " 12 KB" and "345 KB" is
            /// unchanged, so in both the space after the number sits at offset 3.
            /// </summary>
            static string GetFormattedString(
                string field, int maxStartIndex, int maxEndIndex)
            {
                if (string.IsNullOrEmpty(field))
                    return field;

                field = field.Trim();

                int startIndex;
                int endIndex;

                GetNumberStartAndEnd(field, out startIndex, out endIndex);

                // Fields without a digit, or without a space after the number, are returned
                // trimmed but unpadded, and so stay out of alignment.
                if (startIndex == -1 || endIndex == -1)
                    return field;

                string format = string.Format("{{0}}{{1,-{0}}}{{2}}", maxEndIndex - endIndex);

                return string.Format(
                    format,
                    field.Substring(0, startIndex),
                    string.Empty,
                    field.Substring(startIndex, field.Length - startIndex)).TrimEnd();
            }
        }
    }
}
