/*
 * Wraps an ANTLR token stream so that tokens of the types passed to Hide are skipped during
 * lookahead, while staying in the inner stream where GetHiddenTokensAfter can read them. The other
 * members forward to the inner stream.
 */
using System.Collections.Generic;

using Antlr.Runtime;

public class TokenStreamWithHiddenTokens : ITokenStream
{
    ITokenStream mInnerStream;
    List<int> mHiddenTokenIds = new List<int>();

    internal TokenStreamWithHiddenTokens(ITokenStream innerStream)
    {
        mInnerStream = innerStream;
    }

    internal void Hide(int tokenId)
    {
        mHiddenTokenIds.Add(tokenId);
    }

    /// <summary>
    /// Returns the run of hidden tokens right after the given token, or from the stream start when
    /// it is null; the first visible token ends the run and is not included.
    /// </summary>
    internal List<IToken> GetHiddenTokensAfter(IToken token)
    {
        List<IToken> result;

        result = new List<IToken>();

        while( GetNextHiddenToken(ref token))
            result.Add(token);

        return result;
    }

    bool GetNextHiddenToken(ref IToken token)
    {
        int tokenIndex;

        tokenIndex = token == null ? -1 : token.TokenIndex;
        token = mInnerStream.Get(tokenIndex + 1);

        // The token moves forward even when false is returned; callers use the ref value only
        // while the result is true.
        return mHiddenTokenIds.Contains(token.Type);
    }

    int ITokenStream.Range
    {
        get { return mInnerStream.Range; }
    }

    ITokenSource ITokenStream.TokenSource
    {
        get { return mInnerStream.TokenSource; }
    }

    int IIntStream.Index
    {
        get { return mInnerStream.Index; }
    }

    int IIntStream.Count
    {
        get { return mInnerStream.Count; }
    }

    string IIntStream.SourceName
    {
        get { return mInnerStream.SourceName; }
    }

    void IIntStream.Consume()
    {
        mInnerStream.Consume();
    }

    IToken ITokenStream.Get(int i)
    {
        return mInnerStream.Get(i);
    }

    int IIntStream.LA(int i)
    {
        int type;

        // Negative lookback goes straight to the inner stream without skipping.
        if (i < 0)
            return mInnerStream.LA(i);

        // Hidden tokens at the current position are consumed from the inner stream, so a lookahead
        // call also moves the position past them.
        for (;;)
        {
            type = mInnerStream.LA(i < 1 ? i : 1);

            if (!mHiddenTokenIds.Contains(type))
                break;

            mInnerStream.Consume();
        }

        // For lookahead above 1, only visible tokens are counted. Example: with ID WS COMMENT ID
        // left after the skip and WS and COMMENT hidden, LA(2) steps to positions 2 and 3, both
        // hidden, then to 4 and returns the second ID's type.
        int pos = 1;
        for (int n = 1; n < i; n++)
        {
            do
            {
                pos++;
                type = mInnerStream.LA(pos);
            } while (mHiddenTokenIds.Contains(type));
        }

        return type;
    }

    IToken ITokenStream.LT(int k)
    {
        if (k < 0)
            return mInnerStream.LT(k);

        IToken token;

        for (;;)
        {
            // Same skipping as LA, returning the token itself instead of its type.
            token = mInnerStream.LT(k < 1 ? k : 1);

            if (!mHiddenTokenIds.Contains(token.Type))
                break;

            mInnerStream.Consume();
        }

        int pos = 1;
        for (int n = 1; n < k; n++)
        {
            do
            {
                pos++;
                token = mInnerStream.LT(pos);
            } while (mHiddenTokenIds.Contains(token.Type));
        }

        return token;
    }


    int IIntStream.Mark()
    {
        return mInnerStream.Mark();
    }

    void IIntStream.Release(int marker)
    {
        mInnerStream.Release(marker);
    }

    void IIntStream.Rewind(int marker)
    {
        mInnerStream.Rewind(marker);
    }

    void IIntStream.Rewind()
    {
        mInnerStream.Rewind();
    }

    void IIntStream.Seek(int index)
    {
        mInnerStream.Seek(index);
    }

    string ITokenStream.ToString(int start, int stop)
    {
        return mInnerStream.ToString(start, stop);
    }

    string ITokenStream.ToString(IToken start, IToken stop)
    {
        return mInnerStream.ToString(start, stop);
    }
}
