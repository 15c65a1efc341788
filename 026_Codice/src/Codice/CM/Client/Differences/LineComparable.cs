/*
 * A line of text made diffable at two levels. As a whole, Equals compares BaseLine's comparable
 * content for the chosen ComparisonMethodTypes. As a sequence of Word elements, it supports an
 * inner diff. Words are built on the first NumElements or GetElement call and cached. The content
 * is first trimmed at both ends of the characters listed for the comparison method. It is then
 * split either into one Word per character or into runs of identifier characters, runs of spaces
 * and tabs, and single separators.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Codice.CM.Client.Differences
{
	public class LineComparable : BaseLine,IDiffComparable
	{
		public LineComparable(
			string content,
			ComparisonMethodTypes comparisonMethod,
			bool bByChars):base(content,comparisonMethod)
		{
			mbByChars = bByChars;
		}

		public int NumElements
		{
			get
			{
				if(mWords==null)
					mWords = GenerateWords(mContent,mComparisonMethod,mbByChars);

				return mWords.Count;
			}
		}

		public object GetElement(int index)
		{
			if(mWords==null)
				mWords = GenerateWords(mContent,mComparisonMethod,mbByChars);

			return mWords[index];
		}

		public bool Equals(IDiffComparable element)
		{
			LineComparable line = element as LineComparable;

			if(line==null)
				return false;

			return GetComparableContent() == line.GetComparableContent();
		}

		/// <summary>
		/// Computed on first use and cached, so repeated line comparisons do not recompute it.
		/// </summary>
		string GetComparableContent()
		{
			if(mComparableContent==null)
				mComparableContent = BaseLine.CalculateComparableContent(
					mContent,mComparisonMethod);

			return mComparableContent;
		}

		static List<Word> GenerateWords(
			string content,
			ComparisonMethodTypes comparisonMethod,
			bool bByChars)
		{
			if(content == null || content.Length == 0)
				return new List<Word>() ;

			// The strip set is looked up by the comparison method's integer value.
			char[] charsToStrip = mCharsToStrip[(int)comparisonMethod];
			int initialValidPosition = ObtainTheFirstValidPosition(
				content,charsToStrip);
			// If every character is in the strip set, the line has no words.
			if(initialValidPosition == -1)
				return new List<Word>() ;
			int endValidPosition = ObtainTheLastValidPosition(
				content,charsToStrip);

			if(bByChars)
				return GenerateCharWords(content,initialValidPosition,endValidPosition);

			return GenerateWords(content,initialValidPosition,endValidPosition);
		}

		static bool IsIgnoredChar(char c,char[] charsToIgnored)
		{
			foreach(char charValue in charsToIgnored)
			{
				if(c == charValue)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns 0 when there is nothing to strip, the first kept index otherwise, and -1 when
		/// all characters are stripped.
		/// </summary>
		static int ObtainTheFirstValidPosition(string text,char[] charsToIgnored)
		{
			if(charsToIgnored==null || charsToIgnored.Length==0)
				return 0;

			for(int i=0;i<text.Length;i++)
			{
				char c = text[i] ;
				if( !IsIgnoredChar(c,charsToIgnored))
					return i;
			}

			return -1;
		}

		static int ObtainTheLastValidPosition(string text,char[] charsToIgnored)
		{
			if(charsToIgnored==null || charsToIgnored.Length==0)
				return text.Length-1;

			for(int i=text.Length-1;i>=0;i--)
			{
				char c = text[i] ;
				if( !IsIgnoredChar(c,charsToIgnored))
					return i;
			}

			return -1;
		}

		static List<Word> GenerateCharWords(string content,int initial,int end)
		{
			List<Word> words = new List<Word>();

			for(int i=initial;i<=end;i++)
				words.Add(new Word(i,i,content[i].ToString()));

			return words;
		}

		/// <summary>
		/// Example: "a = b1" yields "a", " ", "=", " ", "b1". Adjacent spaces and tabs merge into
		/// one word, as "a  b" yields "a", "  ", "b". Every other separator stands alone, and
		/// identifier characters group together. Each Word records its first and last character
		/// index in the original content.
		/// </summary>
		static List<Word> GenerateWords(string content,int initialValidPosition,int endValidPosition)
		{
			List<Word> words = new List<Word>();

			StringBuilder strWord = new StringBuilder();
			strWord.Append(content[initialValidPosition]);
			char lastChar = content[initialValidPosition];
			int initial = initialValidPosition;
			
			for(int i=initialValidPosition+1;i<=endValidPosition;i++)
			{
				char currentChar = content[i];

				if(IsSeparator(currentChar))
				{
					if(!IsSpace(currentChar) || !IsSpace(lastChar))
					{
						Word currentWord = new Word(initial,i-1,strWord.ToString());
						words.Add(currentWord);
						initial = i;
						strWord = new StringBuilder();
					}
				}
				else if(IsSeparator(lastChar))
				{
					if(!IsSpace(lastChar) || !IsSpace(currentChar))
					{
						Word currentWord = new Word(initial,i-1,strWord.ToString());
						words.Add(currentWord);
						initial = i;
						strWord = new StringBuilder();
					}
				}

				strWord.Append(currentChar);
				lastChar = currentChar;
			}

			Word lastWord = new Word(initial,endValidPosition,strWord.ToString());
			words.Add(lastWord);

			return words;
		}

		/// <summary>
		/// Only tab and space count as whitespace for merging.
		/// </summary>
		static bool IsSpace(char c)
		{
			return c =='\t' || c==' ';
		}

		/// <summary>
		/// ASCII letters, digits, underscore and any character above 127 belong to identifier runs.
		/// Non-ASCII letters and symbols therefore never split a word.
		/// </summary>
		static bool IsSeparator(char c)
		{
			if(c >= 'A' && c <= 'Z')
				return false;
			if(c >= '0' && c <= '9')
				return false;
			if(c == '_')
				return false;
			if(c >= 'a' && c <= 'z')
				return false;
			if(c > 127)
				return false;

			return true;
		}

		/// <summary>
		/// Holds Word instances; it stays null until first requested.
		/// </summary>
		IList mWords;
		readonly bool mbByChars = false;
		string mComparableContent;
	}
}
