/*
 * Turns find-query text into a Query. Read lexes and parses it with the ANTLR-generated lexer and
 * parser, and Parse then runs semantic analysis using the caller's date format. Syntax errors and
 * null references raised while parsing are reported as CmException.
 */
using Antlr.Runtime;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Find
{
    internal static class FindQueryParser
    {
        internal static Query Parse(string query, string customDateFormat)
        {
            Query queryMetadata = Read(query);

            QuerySemanticManager.DoSemanticAnalysis(
                queryMetadata, query, customDateFormat);

            return queryMetadata;
        }

        internal static Query Read(string stringQuery)
        {
            ICharStream input = new ANTLRStringStream(stringQuery);

            QueryLexer lexer = new QueryLexer(input);
            CommonTokenStream tokens = new CommonTokenStream(lexer);
            QueryParser parser = new QueryParser(tokens);

            try
            {
                Query query = parser.query();
                // The parser collects errors as text instead of throwing them, so a non-empty
                // string means the parse failed.
                if (parser.Errors != string.Empty)
                    throw new CmException("FIND_PARSER_ERROR", parser.Errors);

                return query;
            }
            catch (System.NullReferenceException)
            {
                throw new CmException("FIND_PARSER_NULL_ERROR");
            }
        }
    }
}
