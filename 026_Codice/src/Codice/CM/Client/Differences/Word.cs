/*
 * Holds one word with its start and end positions. Equality and hashing look only at the word's
 * text, whose hash is cached on first use.
 */
namespace Codice.CM.Client.Differences
{
    public class Word
    {
        public Word(int initial, int end, string word)
        {
            mInitialPosition = initial;
            mEndPosition = end;
            mWordContent = word;
        }

        public int InitialPosition
        {
            get { return mInitialPosition; }
        }

        public int EndPosition
        {
            get { return mEndPosition; }
        }

        public string WordContent
        {
            get { return mWordContent; }
        }

        public override int GetHashCode()
        {
            // -1 marks the hash as not yet computed. Positions play no part, so the same word at
            // different places compares equal.
            if (mHashCodeToCompare == -1)
                mHashCodeToCompare = mWordContent.GetHashCode();

            return mHashCodeToCompare;
        }

        public override bool Equals(object obj)
        {
            Word word = obj as Word;
            if (word == null)
                return false;

            return this.GetHashCode() == word.GetHashCode();
        }

        int mInitialPosition;
        int mEndPosition;
        string mWordContent;
        int mHashCodeToCompare = -1;
    }
}
