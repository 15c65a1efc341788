/*
 * Parses selector text once with the ANTLR lexer and parser, then rewrites it on demand by walking
 * the parsed tree with replacement rules. Whitespace and comment tokens are hidden from the parser
 * by a wrapping token stream but stay in the underlying stream, and the same wrapper is handed to
 * the tree walker. Switch depends on a successful construction, since it uses the stored parser
 * and tree.
 */
using System.Collections;
using System.IO;

using Codice.CM.Common.Selectors;
using Codice.Client.Selector;

using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace Codice.CM.WorkspaceServer
{
    public class SwitchSelector
    {
        public SwitchSelector (string selector)
        {
            StringReader s = new StringReader (selector);
            // The reader is closed even when parsing throws.
            try
            {
                ParseSelector (s);
            }
            finally
            {
                s.Close();
            }
        }

        public WorkspaceSelector GetSelector ()
        {
            // Null only when no parser was created.
            if (mParser == null)
                return null;

            return mParser.mWorkspaceSelector;
        }

        public string Switch (Hashtable switchRules)
        {
            ITreeNodeStream nodes;
            SelectorTreeWalker walker;

            nodes = new CommonTreeNodeStream(mParser.TreeAdaptor, mTree);
            walker = new SelectorTreeWalker(nodes);

            // The walker receives the hidden-token stream as its filter and the replacement table
            // before it starts walking.
            walker.SetFilter(mTokenStreamWithHiddenTokens);
            walker.SetReplacements(switchRules);

            walker.selector();
            return walker.GetText();
        }

        void ParseSelector (TextReader reader)
        {
            ICharStream input;
            SelectorLexer lex;
            CommonTokenStream tokens;

            input = new ANTLRReaderStream(reader);
            lex = new SelectorLexer(input);
            lex.SkipHidden(false);

            tokens = new CommonTokenStream(lex, 0);
            mTokenStreamWithHiddenTokens = new TokenStreamWithHiddenTokens(tokens);

            mTokenStreamWithHiddenTokens.Hide(SelectorLexer.WS);
            mTokenStreamWithHiddenTokens.Hide(SelectorLexer.COMMENT);

            mParser = new SelectorParser(mTokenStreamWithHiddenTokens);

            Antlr.Runtime.AstParserRuleReturnScope<CommonTree, IToken> r = mParser.selector();
            mTree = r.Tree;

            // Parser errors are collected as text instead of thrown; any non-empty text aborts
            // construction.
            if (mParser.Errors != string.Empty)
                throw new System.Exception (mParser.Errors);
        }

        private SelectorParser mParser;
        private CommonTree mTree;

        private TokenStreamWithHiddenTokens mTokenStreamWithHiddenTokens;
    }
}
