/*
 * Presents a TextFile for display: trailing CR and LF are removed, zero chars become spaces and
 * tabs expand to the next tab stop. It tracks the widest displayed line, measured by an optional
 * IStringMeasurer or by char count, and raises LongestLineChanged when that changes. Edits pass
 * through to the TextFile and update that tracking. It also converts display columns to raw string
 * indexes, finds search matches and maps physical lines to VirtualLines indexes. The static
 * LastLineEnd is shared by every instance and rewritten each time a processed line ends in CR or
 * LF.
 */
namespace Codice.CM.Client.Differences
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    public class VirtualSpace
    {
        /// <summary>
        /// Set by StripNewLineChars from the last processed line that had an ending, and appended
        /// to text passed to InsertLine and ReplaceLine.
        /// </summary>
        public static string LastLineEnd = "\r\n";

        public int TabSpaces
        {
            // Tab width changes the displayed length of lines, so the longest line is searched
            // again.
            set
            {
                mTabSpaces = value;
                CalculateLongestLine();
            }
        }

        public IStringMeasurer StringMeasurer
        {
            set { mStringMeasurer = value; }
        }

        public VirtualSpace()
        {
            Initialize();
        }

        public int LineCount
        {
            get
            {
                if (this.Content != null)
                {
                    return this.Content.NumElements;
                }
                return 0;
            }
        }

        public IList VirtualLines
        {
            get { return mVirtualLines; }
            set
            {
                mVirtualLines = value;
                this.CalculateLongestLine();
            }
        }

        public TextFile Content
        {
            get { return mContent; }
            set
            {
                mContent = value;
                this.CalculateLongestLine();
            }
        }

        public string LongestLine
        {
            get { return mLongestLine; }
            set { mLongestLine = value; }
        }

        /// <summary>
        /// Picks the line with the most displayed chars and offers it to the two-argument overload,
        /// which stores it only when it is wider than the current one. LongestLineChanged is then
        /// raised whether or not anything changed.
        /// </summary>
        public void CalculateLongestLine()
        {
            if (this.Content == null)
            {
                return;
            }

            int longestLine = this.GetLongestLineIndex();
            this.CalculateLongestLine(this.Content.GetString(longestLine), false);
            if (this.LongestLineChanged != null)
            {
                this.LongestLineChanged(this, null);
            }
        }

        /// <summary>
        /// Columns left until the next tab stop. Example with width 8: a tab at column 5 spans 3
        /// columns, and one at column 8 spans a full 8.
        /// </summary>
        public static int GetTabRealSpaces(int tabSpaces, int prevRealPos)
        {
            return tabSpaces - (prevRealPos % tabSpaces);
        }

        /// <summary>
        /// A public delegate field rather than an event, so outside code can also replace or invoke
        /// it.
        /// </summary>
        public System.EventHandler LongestLineChanged;

        /// <summary>
        /// Assigns the field directly, bypassing the Content setter, so the longest line is not
        /// recalculated for the new content.
        /// </summary>
        public List<SearchMatch> GetSearchMatches(string text, bool bCaseSensitive, TextFile content)
        {
            mContent = content;
            return this.GetSearchMatches(text, bCaseSensitive);
        }

        /// <summary>
        /// Searches the displayed form of each line, so positions are display columns after tab
        /// expansion, counted after the removed-line prefix when there is one. Each search restarts
        /// one char past the last hit, so overlapping matches count: "aa" in "aaa" matches at 0 and
        /// 1. Null or empty text gives an empty list.
        /// </summary>
        public List<SearchMatch> GetSearchMatches(string text, bool bCaseSensitive)
        {
            List<SearchMatch> matches = new List<SearchMatch>();

            if (string.IsNullOrEmpty(text))
            {
                return matches;
            }

            StringComparison comparison = GetStringComparison(bCaseSensitive);

            int pos = 0;
            for (int numLine = 0; numLine < Content.NumElements; numLine++)
            {
                pos = -1;
                do
                {
                    string line = GetLineToCompare(numLine);
                    pos = line.IndexOf(text, pos + 1, comparison);

                    if (pos != -1)
                    {
                        matches.Add(GetSearchMatch(numLine, pos, text));
                    }
                }
                while (pos != -1);
            }
            return matches;
        }

        /// <summary>
        /// Strings of one char or less cannot carry the two-char prefix, so they skip the check.
        /// </summary>
        string GetLineToCompare(int numLine)
        {
            string line = GetContent(numLine);

            if (line.Length <= 1)
            { //good chance optimization
                return line;
            }

            if (!IsRemovedLine(line))
            {
                return line;
            }

            return line.Substring(IS_REMOVED_LINE_PREFIX.Length);
        }

        public void Clear()
        {
            this.Initialize();
        }

        /// <summary>
        /// The Content setter runs first and recalculates on an empty file, so Clear raises
        /// LongestLineChanged when a handler is attached; mLongestLine is cleared afterwards.
        /// </summary>
        void Initialize()
        {
            this.Content = new TextFile(null);
            this.mVirtualLines = new ArrayList();
            this.mLongestLine = null;
            mStringMeasurer = null;
            this.mTabSpaces = DEFAULT_TAB_SIZE;
        }

        /// <summary>
        /// Compares displayed char counts, not measured widths. Ties keep the earlier line, and an
        /// empty file gives index 0.
        /// </summary>
        int GetLongestLineIndex()
        {
            int index = 0;
            long longestLineLength = -1;

            for (int i = 0; i < this.Content.NumElements; i++)
            {
                string line = this.ProcessLineForDisplay(this.Content.GetString(i));

                if (line.Length > longestLineLength)
                {
                    longestLineLength = line.Length;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Stores the line only when it is strictly wider than the current longest, so shorter
        /// lines change nothing; bOnlyForOne adds an event for that single update.
        /// </summary>
        void CalculateLongestLine(string line, bool bOnlyForOne)
        {
            string processedLine = this.ProcessLineForDisplay(line);
            if ((processedLine != null) && (GetLineLength(processedLine) > GetLongestLineLength()))
            {
                this.mLongestLine = processedLine;

                if (bOnlyForOne)
                {
                    if (this.LongestLineChanged != null)
                    {
                        this.LongestLineChanged(this, null);
                    }
                }
            }
        }

        float GetLineLength(string line)
        {
            if (line == null || line.Length == 0) return 0;

            if (mStringMeasurer != null)
            {
                return mStringMeasurer.GetTextWidth(line);
            }
            return line.Length;
        }

        float GetLongestLineLength()
        {
            if (mLongestLine == null) return 0;
            return GetLineLength(mLongestLine);
        }

        /// <summary>
        /// Example with tab width 8: "ab\tc\r\n" becomes "ab", six spaces and "c", and LastLineEnd
        /// becomes "\r\n" as a side effect.
        /// </summary>
        string ProcessLineForDisplay(string source)
        {
            if (source == null)
            {
                return null;
            }
            if (source == string.Empty)
            {
                return source;
            }

            string line = VirtualSpace.StripNewLineChars(source);
            line = this.ReplaceTabs(line);
            return line;
        }

        string ReplaceTabs(string source)
        {
            if (source.IndexOf('\t') == -1)
            {
                return source;
            }
            StringBuilder builder = new StringBuilder(source.Length);
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '\t')
                {
                    // The builder's length is the display column reached so far, so tab stops are
                    // measured on the expanded text.
                    int tabRealSpaces = GetTabRealSpaces(mTabSpaces, builder.Length);
                    for (int j = 0; j < tabRealSpaces; j++)
                    {
                        builder.Append(' ');
                    }
                    continue;
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Columns are display columns and are turned into raw indexes first. On one line, the
        /// substring between them is returned without LastLineEnd. Across lines, the first line's
        /// tail, the whole middle lines with their endings and the last line's head are joined,
        /// skipping removed lines. An empty or missing first line gives an empty string.
        /// </summary>
        public string GetRawContent(int initialLine, int initialColumn, int endLine, int endColumn)
        {
            int initialRawColumn = GetRawColumn(initialLine, initialColumn);

            int endRawColumn = GetRawColumn(endLine, endColumn);

            string line = GetRawContent(initialLine);

            if (string.IsNullOrEmpty(line))
                return string.Empty;

            if (initialLine == endLine)
            {
                if (IsRemovedLine(line))
                    return string.Empty;

                return line.Substring(
                    initialRawColumn,
                    endRawColumn - initialRawColumn).Replace(LastLineEnd, string.Empty);
            }

            StringBuilder rawContent = new StringBuilder();

            if (!IsRemovedLine(line))
            {
                rawContent.Append(line.Substring(initialRawColumn));
            }

            for (int numLine = initialLine + 1; numLine < endLine; numLine++)
            {
                line = GetRawContent(numLine);

                if (!IsRemovedLine(line))
                {
                    rawContent.Append(line);
                }
            }

            line = GetRawContent(endLine);
            if (!string.IsNullOrEmpty(line) && !IsRemovedLine(line))
            {
                rawContent.Append(line.Substring(0, endRawColumn).Replace(LastLineEnd, string.Empty));
            }

            return rawContent.ToString();
        }

        public static bool IsRemovedLine(string text)
        {
            return text.Length >= 2
                && text[0] == IS_REMOVED_LINE_PREFIX[0] && text[1] == IS_REMOVED_LINE_PREFIX[1];
        }

        /// <summary>
        /// If the column is beyond the eol ( i.e. column=50, and eol is at column=49) the eol index is returned
        /// </summary>
        int GetRawColumn(int line, int column)
        {
            int rawColumn;
            GetColumn(line, column, MovementDirection.Right, out rawColumn);
            return rawColumn;
        }

        /// <summary>
        /// Returns the raw column (ex. pressing tab counts in console editor as 1 char, in raw mode as tabspaces) this is used for (get the virtual column for mouse selections
        /// </summary>
        /// <param name="rawColumn">out parameter will contain raw column. Simple use input parameter targetColumn would be wrong when we are using tabs</param>
        public int GetColumn(int line, int targetColumn, MovementDirection direction, out int rawColumn)
        {
            // Walks the raw string while tracking the display column: a tab advances to the next
            // tab stop, while CR and LF advance nothing. A target inside a tab's span snaps to its
            // start for Left, its end for Right, and the nearer edge for Override, with ties going
            // to the start. With width 8 and a tab at column 0, target 3 gives 0 and target 5
            // gives 8.
            rawColumn = 0;
            if (targetColumn == 0)
                return 0;

            string lineString = GetRawContent(line);
            int virtualColumn = 0;

            if (lineString != null)
            {
                // obtain the number of characters up to the X offset concerning tab count
                for (rawColumn = 0; rawColumn < lineString.Length; rawColumn++)
                {
                    switch (lineString[rawColumn])
                    {
                        case TAB:
                            int spaces = GetTabRealSpaces(mTabSpaces, virtualColumn);
                            if (targetColumn >= virtualColumn && targetColumn < virtualColumn + spaces)
                            {
                                switch (direction)
                                {
                                    case MovementDirection.Left:
                                        return virtualColumn;

                                    case MovementDirection.Right:
                                        return virtualColumn + spaces;

                                    case MovementDirection.Override:
                                        int middle = virtualColumn + spaces / 2;
                                        int moveDirection = middle - targetColumn;

                                        if (moveDirection >= 0)
                                            return virtualColumn;

                                        return virtualColumn + spaces;
                                }
                            }
                            virtualColumn += spaces;
                            break;

                        case VirtualSpace.CARRIAGE_RETURN:
                        case VirtualSpace.LINE_FEED:
                            break;

                        // Right and Override stop at the first char whose start column reaches the
                        // target, leaving rawColumn on it: for "abc" and target 2 both give 2.
                        // Left stops when a char's end column equals the target.
                        default:
                            if (direction == MovementDirection.Left)
                            {
                                if (++virtualColumn == targetColumn)
                                    return targetColumn;
                            }
                            else
                            {
                                if (virtualColumn++ >= targetColumn)
                                    return targetColumn;
                            }
                            break;
                    } // switch
                } // for
            }

            // A target past the end gives 0 for Left. Otherwise rawColumn becomes the raw length
            // and the displayed length is returned.
            if (direction == MovementDirection.Left)
            {
                return 0;
            }

            if (lineString != null)
                rawColumn = lineString.Length;

            return (this.GetContent(line)).Length;
        }

        /// <summary>
        /// Trims all trailing CR and LF chars and records what was removed in the static
        /// LastLineEnd.
        /// </summary>
        protected static string StripNewLineChars(string source)
        {
            string result = source.TrimEnd(CARRIAGE_RETURN, LINE_FEED);
            if (source.Length != result.Length)
            {
                VirtualSpace.LastLineEnd = source.Substring(result.Length);
            }

            return result;
        }

        /// <summary>
        /// Zero chars become spaces before display processing; out-of-range lines give null.
        /// </summary>
        public string GetContent(int line)
        {
            string content = this.Content.GetString(line);

            if (content != null)
            {
                return ProcessLineForDisplay(content.Replace('\0', ' '));
            }
            return null;
        }

        public string GetRawContent(int line)
        {
            return this.Content.GetString(line);
        }

        /// <summary>
        /// The check reads the old line, so it must run before the replacement. If the old line may
        /// have been the longest, a full search follows; otherwise only the new text is offered.
        /// </summary>
        public void ReplaceLine(int line, string newLine)
        {
            bool bIsLongestLineModified = NeedRecalculateLongestLineLength(line, 1);

            Content.ReplaceLine(line, newLine + LastLineEnd);
            if (bIsLongestLineModified)
            {
                CalculateLongestLine();
            }
            else
            {
                CalculateLongestLine(newLine, true);
            }
        }

        /// <summary>
        /// The text is stored as given, with no line ending appended.
        /// </summary>
        public void AddLine(string newLine)
        {
            Content.AddLine(newLine);
            CalculateLongestLine(newLine, true);
        }

        public void InsertLine(int line, string newLine)
        {
            Content.InsertLine(line, newLine + LastLineEnd);
            CalculateLongestLine(newLine, true);
        }

        /// <summary>
        /// Only a removal that may take away the longest line triggers a full search.
        /// </summary>
        public void RemoveLine(int line)
        {
            bool bIsLongestLineModified = NeedRecalculateLongestLineLength(line, 1);

            Content.RemoveLine(line);

            if (bIsLongestLineModified)
            {
                CalculateLongestLine();
            }
        }

        public void RemoveLines(int line, int numLines)
        {
            bool bIsLongestLineModified = NeedRecalculateLongestLineLength(line, numLines);

            Content.RemoveLines(line, numLines);

            if (bIsLongestLineModified)
            {
                CalculateLongestLine();
            }
        }

        /// <summary>
        /// True when any of the numLines lines starting at line is at least as long as the stored
        /// longest line, so it must be called before those lines change.
        /// </summary>
        bool NeedRecalculateLongestLineLength(int line, int numLines)
        {
            for (int i = 0; i < numLines; i++)
            {
                string lineProcessed = this.ProcessLineForDisplay(Content.GetString(line + i));
                if (lineProcessed != null && lineProcessed.Length >= GetLongestLineLength())
                    return true;
            }

            return false;
        }

        public int GetVirtualIndexForPhysicalLine(int line)
        {
            return GetVirtualIndexForPhysicalLine(mVirtualLines, line);
        }

        StringComparison GetStringComparison(bool bCaseSensitive)
        {
            if (bCaseSensitive)
                return StringComparison.CurrentCulture;

            return StringComparison.CurrentCultureIgnoreCase;
        }

        static SearchMatch GetSearchMatch(int line, int pos, string text)
        {
            return new SearchMatch(line, pos, pos + text.Length);
        }

        /// <summary>
        /// Entries hold 1-based line numbers, hence line + 1. A null list gives -1, an empty one
        /// gives 0, and a line not found gives -1.
        /// </summary>
        static int GetVirtualIndexForPhysicalLine(IList virtualLines, int line)
        {
            if (virtualLines == null)
                return -1;

            if (virtualLines.Count == 0)
                return 0;

            for (int i = 0; i < virtualLines.Count; i++)
            {
                if ((int)virtualLines[i] == (line + 1))
                {
                    return i;
                }
            }

            return -1;
        }

        string mLongestLine = null;
        IStringMeasurer mStringMeasurer = null;

        TextFile mContent;
        IList mVirtualLines;
        int mTabSpaces = DEFAULT_TAB_SIZE;

        const char TAB = '\t';
        const char CARRIAGE_RETURN = '\r';
        const char LINE_FEED = '\n';
        const string IS_REMOVED_LINE_PREFIX = "\xFF\xFF";

        /// <summary>
        /// Tab width used until TabSpaces is set.
        /// </summary>
        const int DEFAULT_TAB_SIZE = 8;
    }
}
