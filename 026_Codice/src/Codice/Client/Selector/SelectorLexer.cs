/*
 * Splits selector text into tokens for the ANTLR runtime. mTokens looks at the next one or two
 * characters and hands off to one rule: white space, a // comment, a quoted name, an integer, or a
 * word. Each rule consumes its characters and sets state.type, and the base Lexer emits that token
 * unless SkipIfHidden called Skip. Words are lower-cased and looked up in the keyword table, so
 * keywords match in any case and any other word becomes ID.
 */
namespace Codice.Client.Selector
{
    using System.Collections.Generic;

    using Antlr.Runtime;

    /** <summary>The lexer for selector configuration files, partner of SelectorParser</summary> */
    [System.CLSCompliant(false)]
    public class SelectorLexer : Antlr.Runtime.Lexer
    {
        /// <summary>
        /// DIGIT and NL have numbers, but no rule here sets them, because digits come out inside
        /// INT and line breaks inside WS.
        /// </summary>
        public const int EOF = -1;
        public const int BASELINE = 4;
        public const int BR = 5;
        public const int BRANCH = 6;
        public const int BRANCHPERTASK = 7;
        public const int CHANGESET = 8;
        public const int CHECKOUT = 9;
        public const int CO = 10;
        public const int COMMENT = 11;
        public const int CUTINHERITANCE = 12;
        public const int DIGIT = 13;
        public const int ID = 14;
        public const int INT = 15;
        public const int LABEL = 16;
        public const int LB = 17;
        public const int MOUNT = 18;
        public const int NAME = 19;
        public const int NL = 20;
        public const int NORECURSIVE = 21;
        public const int PATH = 22;
        public const int REP = 23;
        public const int REPOSITORY = 24;
        public const int REVNO = 25;
        public const int ROOT = 26;
        public const int SH = 27;
        public const int SHELVE = 28;
        public const int SMARTBRANCH = 29;
        public const int WS = 30;

        public SelectorLexer()
        {
        }

        public SelectorLexer(ICharStream input)
            : this(input, new RecognizerSharedState())
        {
        }

        public SelectorLexer(ICharStream input, RecognizerSharedState state)
            : base(input, state)
        {
        }

        public override string GrammarFileName
        {
            get { return "Selector.g3"; }
        }

        /// <summary>
        /// By default white space (new lines included) and comments are skipped. With false they
        /// are emitted as WS and COMMENT tokens, so a token stream can hide them from the parser
        /// and still give them back to rebuild the original text.
        /// </summary>
        public void SkipHidden(bool bSkipHidden)
        {
            mbSkipHidden = bSkipHidden;
        }

        public override void mTokens()
        {
            // LA(1) peeks without consuming. The checks run in order, so a lone '/' not followed
            // by another '/' falls through to the exception.
            int c = input.LA(1);

            if (IsWhiteSpace(c))
            {
                mWS();
                return;
            }

            if (c == '/' && input.LA(2) == '/')
            {
                mCOMMENT();
                return;
            }

            // The opening quote is passed on, so a name ends only at the same kind of quote and
            // 'a"b' is one NAME.
            if (c == '"' || c == '\'')
            {
                mNAME(c);
                return;
            }

            if (IsDigit(c))
            {
                mINT();
                return;
            }

            // Underscore counts as a letter, so _x starts a word. A digit cannot start a word, so
            // 2abc lexes as INT 2 followed by ID abc.
            if (IsLetter(c))
            {
                mWORD();
                return;
            }

            // Any other character, such as '-' or a non-ASCII letter, has no rule and raises
            // NoViableAltException for the base lexer to handle.
            NoViableAltException nvae = new NoViableAltException(string.Empty, 0, 0, input);
            throw nvae;
        }

        // WS : (' ' | '\t' | NL)+ ;  NL : '\r'? '\n' ;
        void mWS()
        {
            // A run of spaces, tabs and line breaks in any mix becomes one WS token, so "\r\n  "
            // is a single token.
            while (IsWhiteSpace(input.LA(1)))
                MatchAny();

            state.type = WS;
            SkipIfHidden();
        }

        // COMMENT : '//' ~('\r' | '\n')* ;
        void mCOMMENT()
        {
            Match("//");

            // Stops before the line break and leaves it for WS. It also stops at end of input, so
            // a last line without a newline still ends the comment.
            while (input.LA(1) != '\r' && input.LA(1) != '\n' && input.LA(1) != CharStreamConstants.EndOfFile)
                MatchAny();

            state.type = COMMENT;
            SkipIfHidden();
        }

        // NAME : '"' ~'"'* '"' | '\'' ~'\''* '\'' ;
        void mNAME(int quote)
        {
            Match(quote);

            // There are no escapes: the name ends at the first matching quote, and reaching end of
            // input first throws MismatchedTokenException.
            while (input.LA(1) != quote)
            {
                if (input.LA(1) == CharStreamConstants.EndOfFile)
                {
                    MismatchedTokenException mte = new MismatchedTokenException(quote, input);
                    throw mte;
                }

                MatchAny();
            }

            Match(quote);

            // NAME is never hidden, and its text keeps both quotes.
            state.type = NAME;
        }

        // INT : DIGIT+ ;
        void mINT()
        {
            // Only digits are taken, with no sign or decimal point.
            while (IsDigit(input.LA(1)))
                MatchAny();

            state.type = INT;
        }

        // keywords, or ID : ('a'..'z' | 'A'..'Z' | '_') ('a'..'z' | 'A'..'Z' | '_' | DIGIT)* ;
        void mWORD()
        {
            // CharIndex is the offset of the next character, so the word's text is cut between the
            // start and end offsets.
            int start = CharIndex;

            while (IsLetter(input.LA(1)) || IsDigit(input.LA(1)))
                MatchAny();

            // Lower-casing makes Branch, BRANCH and branch all the BRANCH keyword, and the
            // invariant culture keeps this the same on every machine.
            string word = input.Substring(start, CharIndex - start).ToLowerInvariant();

            int keywordType;
            // The short forms br, lb, co and sh have their own token types, distinct from branch,
            // label, checkout and shelve.
            state.type = KEYWORDS.TryGetValue(word, out keywordType) ? keywordType : ID;
        }

        void SkipIfHidden()
        {
            // Skip makes the base lexer drop the token instead of emitting it.
            if (mbSkipHidden)
                Skip();
        }

        static bool IsWhiteSpace(int c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n';
        }

        static bool IsDigit(int c)
        {
            return c >= '0' && c <= '9';
        }

        static bool IsLetter(int c)
        {
            // ASCII only, so accented letters do not count as letters here.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
        }

        /// <summary>
        /// True by default, so the lexer hides white space and comments without any SkipHidden
        /// call.
        /// </summary>
        bool mbSkipHidden = true;

        /// <summary>
        /// Keys must be lower case because words are lowered before lookup, and an upper-case key
        /// would never match.
        /// </summary>
        static readonly Dictionary<string, int> KEYWORDS = new Dictionary<string, int>()
        {
            { "baseline", BASELINE },
            { "br", BR },
            { "branch", BRANCH },
            { "branchpertask", BRANCHPERTASK },
            { "changeset", CHANGESET },
            { "checkout", CHECKOUT },
            { "co", CO },
            { "cutinheritance", CUTINHERITANCE },
            { "label", LABEL },
            { "lb", LB },
            { "mount", MOUNT },
            { "norecursive", NORECURSIVE },
            { "path", PATH },
            { "rep", REP },
            { "repository", REPOSITORY },
            { "revno", REVNO },
            { "root", ROOT },
            { "sh", SH },
            { "shelve", SHELVE },
            { "smartbranch", SMARTBRANCH },
        };
    }
}
