/*
 * Turns find query text into tokens, one per call to mTokens, by dispatching on the next
 * character. Separators, quoted strings and comparison operators each have their own matcher, and
 * a leading digit, or a minus followed by a digit, starts a number. A word becomes a keyword token
 * when its upper-cased text is in KEYWORDS, and an ID otherwise. Any other character, an
 * unterminated string or a lone '!' throws an ANTLR recognition exception.
 */
namespace Codice.Client.BaseCommands
{
    using System.Collections.Generic;

    using Antlr.Runtime;

    /// <summary>
    /// The lexer for find queries, partner of QueryParser. Keywords are matched ignoring case,
    /// white space is skipped.
    /// </summary>
    [System.CLSCompliant(false)]
    public class QueryLexer : Lexer
    {
        /// <summary>
        /// These values are the token types written to state.type for the parser to match; EOF is
        /// ANTLR's end-of-input type.
        /// </summary>
        public const int EOF = -1;
        public const int AND = 4;
        public const int ASC = 5;
        public const int BETWEEN = 6;
        public const int BY = 7;
        public const int COLON = 8;
        public const int DESC = 9;
        public const int DIGIT = 10;
        public const int FIND = 11;
        public const int ID = 12;
        public const int LIKE = 13;
        public const int LIMIT = 14;
        public const int LONG = 15;
        public const int LPAREN = 16;
        public const int NL = 17;
        public const int NOT = 18;
        public const int OFFSET = 19;
        public const int ON = 20;
        public const int OPERATOR = 21;
        public const int OR = 22;
        public const int ORDER = 23;
        public const int REPOSITORIES = 24;
        public const int REPOSITORY = 25;
        public const int RPAREN = 26;
        public const int STRING = 27;
        public const int WHERE = 28;
        public const int WS = 29;

        public QueryLexer()
        {
        }

        /// <summary>
        /// Creates a fresh RecognizerSharedState, so the lexer shares no token state with any other
        /// recognizer.
        /// </summary>
        public QueryLexer(ICharStream input)
            : this(input, new RecognizerSharedState())
        {
        }

        public QueryLexer(ICharStream input, RecognizerSharedState state)
            : base(input, state)
        {
        }

        public override string GrammarFileName
        {
            get { return "Query.g"; }
        }

        /// <summary>
        /// ANTLR calls this once per token: it must consume at least one character and set
        /// state.type. One character of lookahead picks the rule.
        /// </summary>
        public override void mTokens()
        {
            int c = input.LA(1);

            switch (c)
            {
                case ' ':
                case '\t':
                case '\r':
                case '\n':
                    mWS();
                    return;
                case '(':
                    MatchSingle(LPAREN);
                    return;
                case ')':
                    MatchSingle(RPAREN);
                    return;
                case ':':
                    MatchSingle(COLON);
                    return;
                // The opening quote is passed on so only the same kind closes the string: 'say
                // "hi"' is one STRING.
                case '"':
                case '\'':
                    mSTRING(c);
                    return;
                case '=':
                case '<':
                case '>':
                case '!':
                    mOPERATOR(c);
                    return;
            }

            // A minus starts a number only when a digit follows: "-5" is LONG, while "-x" falls
            // through to the throw.
            if (IsDigit(c) || (c == '-' && IsDigit(input.LA(2))))
            {
                mLONG();
                return;
            }

            // Words start with a letter or '_'; digits and '.' may follow, so "item.name2" is one
            // token.
            if (IsLetter(c))
            {
                mWORD();
                return;
            }

            // Reached for any other start character, for example '/', ',' or '*'.
            throw new NoViableAltException(string.Empty, 0, 0, input);
        }

        // WS : (' ' | '\t' | NL)+ ;  NL : '\r'? '\n' ;
        void mWS()
        {
            // The whole run, "\r\n" included, is consumed here, so it makes a single token.
            while (input.LA(1) == ' ' || input.LA(1) == '\t' ||
                   input.LA(1) == '\r' || input.LA(1) == '\n')
                MatchAny();

            state.type = WS;
            // Skip makes ANTLR drop the token, so the parser never sees white space.
            Skip();
        }

        void MatchSingle(int type)
        {
            MatchAny();
            state.type = type;
        }

        // STRING : '"' ~'"'* '"' | '\'' ~'\''* '\'' ;
        void mSTRING(int quote)
        {
            Match(quote);

            // There is no escape: a string cannot contain its own quote, only the other kind.
            while (input.LA(1) != quote)
            {
                // Without this check an unterminated string would keep reading at end of input; it
                // throws instead.
                if (input.LA(1) == CharStreamConstants.EndOfFile)
                    throw new MismatchedTokenException(quote, input);

                MatchAny();
            }

            // The token's text includes both quotes.
            Match(quote);

            state.type = STRING;
        }

        // OPERATOR : '=' | '!=' | '<>' | '<' | '<=' | '>' | '>=' ;
        void mOPERATOR(int c)
        {
            if (c == '!')
            {
                // Match throws when '=' does not follow, so '!' alone is an error.
                Match("!=");
            }
            else
            {
                MatchAny();

                // Traces: "<=" and ">=" take the '='; "<>" takes the '>'; "==" gives "=" now and a
                // second "=" token next; "><" gives ">" then "<".
                if (input.LA(1) == '=' && c != '=')
                    MatchAny();
                else if (c == '<' && input.LA(1) == '>')
                    MatchAny();
            }

            state.type = OPERATOR;
        }

        // LONG : '-'? DIGIT+ ;
        void mLONG()
        {
            if (input.LA(1) == '-')
                MatchAny();

            // Any number of digits is taken; no range check is made here.
            while (IsDigit(input.LA(1)))
                MatchAny();

            state.type = LONG;
        }

        // keywords, or ID : ('a'..'z' | 'A'..'Z' | '_') ('a'..'z' | 'A'..'Z' | '_' | '.' | DIGIT)* ;
        void mWORD()
        {
            int start = CharIndex;

            // The first character already passed IsLetter, so this loop consumes it as well.
            while (IsLetter(input.LA(1)) || IsDigit(input.LA(1)) || input.LA(1) == '.')
                MatchAny();

            // Upper-casing makes "find", "Find" and "FIND" all match; it affects only the lookup,
            // not the token's text.
            string word = input.Substring(start, CharIndex - start).ToUpperInvariant();

            int keywordType;
            // For example "repositories" gives REPOSITORIES, while "branch" or "find.x" gives ID.
            state.type = KEYWORDS.TryGetValue(word, out keywordType) ? keywordType : ID;
        }

        static bool IsDigit(int c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// ASCII only: an accented letter is not a letter and fails to lex.
        /// </summary>
        static bool IsLetter(int c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
        }

        /// <summary>
        /// Keys must be upper case, since words are upper-cased before lookup.
        /// </summary>
        static readonly Dictionary<string, int> KEYWORDS = new Dictionary<string, int>()
        {
            { "AND", AND },
            { "ASC", ASC },
            { "BETWEEN", BETWEEN },
            { "BY", BY },
            { "DESC", DESC },
            { "FIND", FIND },
            { "LIKE", LIKE },
            { "LIMIT", LIMIT },
            { "NOT", NOT },
            { "OFFSET", OFFSET },
            { "ON", ON },
            { "OR", OR },
            { "ORDER", ORDER },
            { "REPOSITORIES", REPOSITORIES },
            { "REPOSITORY", REPOSITORY },
            { "WHERE", WHERE },
        };
    }
}
