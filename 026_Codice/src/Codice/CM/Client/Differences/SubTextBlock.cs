/*
 * A window of count words, starting at startIndex, within a shared LinealWords list, diffed as a
 * sequence of its own. Equals compares elements with object !=, which is reference equality, so
 * two blocks match only when they hold the same Word instances.
 */
using System;

namespace Codice.CM.Client.Differences
{
	public class SubTextBlock : IDiffComparable
	{
		internal SubTextBlock(LinealWords linealWords,int startIndex,int count)
		{
			mLinealWords = linealWords;
			mStartIndex = startIndex;
			mNumElements = count;
		}

		public int NumElements
		{
			get { return mNumElements; }
		}

		public object GetElement(int index)
		{
			if(index>mNumElements)
				throw new ArgumentOutOfRangeException("index");

			return mLinealWords.GetWord(index+mStartIndex);
		}

		public bool Equals(IDiffComparable block)
		{
			if(block.NumElements != NumElements)
				return false;

			for(int i =  0; i < NumElements; i++)
			{
				if(GetElement(i) != block.GetElement(i))
					return false;
			}

			return true;
		}

		readonly LinealWords mLinealWords;
		readonly int mStartIndex;
		readonly int mNumElements = -1;
	}
}
