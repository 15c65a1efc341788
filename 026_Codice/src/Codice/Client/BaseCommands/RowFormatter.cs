/*
 * Builds a composite format string for a fixed-width status table. Each column is as wide as the
 * longer of its header and the longest field in that column. Headers and length delegates are
 * paired by position, so both lists must have the same count.
 */
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RowFormatter
    {
        public static string GetRowStringFormat(
            IList<string> headers,
            IList<StatusChangeInfo> statusChangeInfos,
            IList<StatusChangeInfo.GetFieldLength> fieldLengths)
        {
            CmAssert.AssertAreEqual(headers.Count, fieldLengths.Count, "Invalid header or field count");

            List<int> maxFieldsLength = new List<int>();

            foreach (string header in headers)
            {
                maxFieldsLength.Add(header.Length);
            }

            foreach (StatusChangeInfo statusChangeInfo in statusChangeInfos)
            {
                int currField = 0;

                // The delegate at position currField measures the column whose header is at that
                // same position.
                foreach (StatusChangeInfo.GetFieldLength fieldLengthInfo in fieldLengths)
                {
                    int fieldLength = fieldLengthInfo(statusChangeInfo);

                    if (fieldLength > maxFieldsLength[currField])
                        maxFieldsLength[currField] = fieldLength;

                    currField++;
                }
            }

            StringBuilder resultSB = new StringBuilder();

            resultSB.Append("    ");

            int fieldNum = 0;

            foreach (int maxFieldLength in maxFieldsLength)
            {
                // For example, column 0 with width 12 gives "{0,-12}    ". This left-aligns the
                // value, pads it to 12 characters, and adds four spaces as a separator.
                resultSB.AppendFormat("{{{0},-{1}}}    ", fieldNum++, maxFieldLength);
            }

            return resultSB.ToString();
        }
    }
}
