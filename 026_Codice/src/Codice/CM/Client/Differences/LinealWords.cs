/*
 * Flattens the Word elements of an array of lines into one list, line after line. The list is
 * built on the first GetWord call and cached, so any word in the block can be addressed by a
 * single running index.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences
{
	internal class LinealWords
	{
		internal LinealWords(LineComparable[] lines)
		{
			mLines = lines;
		}

		internal object GetWord(int index)
		{
			if(mLinealWords==null)
				mLinealWords = CalculateLinealWords(mLines);

			return mLinealWords[index];
		}

		static List<Word> CalculateLinealWords(LineComparable[] lines)
		{

			List<Word> words = new List<Word>();

			foreach(LineComparable line in lines)
			{
				int numElements = line.NumElements;
				for(int i = 0; i < numElements; i++)
					words.Add((Word)line.GetElement(i));
			}

			return words;
		}

		readonly LineComparable[] mLines;
		List<Word> mLinealWords;
	}
}
