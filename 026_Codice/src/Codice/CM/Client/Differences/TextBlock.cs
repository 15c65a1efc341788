/*
 * A run of consecutive lines diffed as the flattened sequence of all their words, read through a
 * shared LinealWords. AbsoluteStartLine and AbsoluteEndLine place the run in the file.
 * BuildSubTextBlock takes a line range and converts it to a word range by summing each line's
 * NumElements. Example: with lines of 3, 2 and 4 words, BuildSubTextBlock(1,2) gives word offset 3
 * and count 2+4 = 6.
 */
using System;
using System.Text;

namespace Codice.CM.Client.Differences
{
	public class TextBlock : IDiffComparable
	{
		public TextBlock(LineComparable[] linesByWord,int startLine)
		{
			mLines = linesByWord;
			mAbsoluteStartLine = startLine;

			mLinealWords = new LinealWords(linesByWord);
		}

		public SubTextBlock BuildSubTextBlock(int startIndex,int count)
		{
			// Returns null for a negative start, a count of zero or less, or a line range that
			// runs past the last line.
			if(startIndex<0 || count<=0)
				return null;

			if(startIndex+count>mLines.Length)
				return null;

			int realStartIndex = CalculateNumElements(mLines, 0, startIndex);
			int realCount = CalculateNumElements(mLines, startIndex, count);

			return new SubTextBlock(mLinealWords, realStartIndex, realCount);
		}

		public int NumElements
		{
			get
			{
				// -1 marks the count as not yet computed; it is cached after the first call.
				if(mNumElements==-1)
					mNumElements = CalculateNumElements(mLines,0,mLines.Length);

				return mNumElements;
			}
		}

		public object GetElement(int index)
		{
			return mLinealWords.GetWord(index);
		}

		/// <summary>
		/// Elements are compared by reference, as in SubTextBlock.
		/// </summary>
		public bool Equals(IDiffComparable block)
		{
			if(NumElements != block.NumElements)
				return false;

			for(int i =  0; i < NumElements; i++)
			{
				if(GetElement(i) != block.GetElement(i))
					return false;
			}

			return true;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach(LineComparable line in mLines)
			{
				stringBuilder.Append(line.ToString());
				stringBuilder.Append(Environment.NewLine);
			}

			return stringBuilder.ToString();
		}

		public int AbsoluteStartLine
		{
			get { return mAbsoluteStartLine; }
		}

		public int AbsoluteEndLine
		{
			// For a block with no lines this evaluates to one less than the start line.
			get { return mAbsoluteStartLine+mLines.Length-1; }
		}

		public int NumLines
		{
			get { return mLines.Length; }
		}

		static int CalculateNumElements(LineComparable[] lines,int startIndex,int count)
		{
			int numElements = 0;
			for(int i = startIndex; i < startIndex + count; i++)
				numElements += lines[i].NumElements;

			return numElements;
		}

		readonly LineComparable[] mLines;
		readonly int mAbsoluteStartLine;

		int mNumElements = -1;

		readonly LinealWords mLinealWords;
	}
}
