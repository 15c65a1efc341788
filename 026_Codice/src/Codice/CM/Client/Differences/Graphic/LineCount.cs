/*
 * Counts lines as one plus the number of line terminators, where \r\n counts once and a lone \r or
 * \n also counts.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public static class LineCount
    {
        public static int GetLineCount(string input)
        {
            // Null gives 0 while an empty string gives 1; "a\r\nb\nc\r" gives 4, because a
            // trailing terminator starts an empty last line.
            if (input == null)
                return 0;

            int lineCount = 1;

            for (int i = 0, length = input.Length; i != length; i++)
            {
                switch (input[i])
                {
                    case '\r':
                        lineCount++;

                        if ((i + 1 != length) && (input[i + 1] == '\n'))
                            i++;

                        break;

                    case '\n':
                        lineCount++;
                        break;
                }
            }

            return lineCount;
        }
    }
}
