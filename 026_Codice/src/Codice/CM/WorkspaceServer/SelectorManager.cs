/*
 * Turns selector text into a WorkspaceSelector using the ANTLR lexer and parser generated for the
 * selector grammar.
 */
using System;

using Antlr.Runtime;

using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Utils;
using Codice.Client.Selector;

namespace Codice.CM.WorkspaceServer
{
    public class SelectorManager
    {
        /// <summary>
        /// The full parse runs before errors are checked; any collected error text is thrown as a
        /// plain Exception carrying that text.
        /// </summary>
        public static WorkspaceSelector ParseSelector(string selector)
        {
            ICharStream input = new ANTLRStringStream(selector);

            SelectorLexer lex = new SelectorLexer(input);
            ITokenStream tokenStream = new CommonTokenStream(lex);

            SelectorParser parser = new SelectorParser(tokenStream);

            parser.selector();

            WorkspaceSelector resultSelector = parser.mWorkspaceSelector;

            if (parser.Errors != string.Empty)
                throw new Exception(parser.Errors);

            return resultSelector; 
        }
    }
}
