/*
 * Parses workspace selectors through SelectorManager and find queries through the ANTLR lexer and
 * parser, with no server. A bad selector throws an exception whose message carries the parser
 * errors, while the query parser gathers its errors in its Errors string and does not throw. The
 * tests check the parsed fields directly.
 */
using System;
using System.Collections.Generic;

using Antlr.Runtime;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.WorkspaceServer;
using Xunit;

public class SelectorTests
{
    [Fact]
    public void WorkspaceSelectorIsParsedIntoItsRules()
    {
        // The "/" rule has no norecursive, so it is recursive; its smartbranch clause supplies
        // both branch name and changeset.
        WorkspaceSelector selector = SelectorManager.ParseSelector(
            "repository \"code@localhost:8087\"\n" +
            "  path \"/\"\n" +
            "    smartbranch \"/main/task1\" changeset \"42\"\n" +
            "  path \"/lib\" norecursive\n" +
            "    br \"/main\"\n" +
            "    co \"/main\"\n");

        RepositorySelector repository = Assert.Single(selector.Selectors);
        Assert.Equal("code@localhost:8087", repository.name);
        Assert.Equal(2, repository.items.Length);

        ItemSelector root = repository.items[0];
        Assert.Equal("/", root.path);
        Assert.True(root.recursive);
        Assert.True(root.branch.smart);
        Assert.Equal("/main/task1", root.branch.name);
        Assert.Equal("42", root.branch.changeset);
        // There is no co rule under "/", yet its checkout branch is expected to be the smartbranch
        // branch.
        Assert.Equal("/main/task1", root.checkout.name);

        ItemSelector lib = repository.items[1];
        Assert.Equal("/lib", lib.path);
        Assert.False(lib.recursive);
        Assert.False(lib.branch.smart);
        // The br rule is not smart, and the co rule sets the checkout branch.
        Assert.Equal("/main", lib.checkout.name);
    }

    [Fact]
    public void SelectorWithoutPathRuleFailsWithTheParserErrors()
    {
        Exception ex = Assert.ThrowsAny<Exception>(() =>
            SelectorManager.ParseSelector("repository \"code\"\n  br \"/main\"\n"));

        Assert.Contains("line 2", ex.Message);
    }

    [Fact]
    public void FindQueryIsParsedIntoItsConditions()
    {
        QueryParser parser = BuildQueryParser(
            "find changeset where branch = 'main' and (owner = 'me' or date > '2020/01/01') " +
            "order by date desc limit 10");

        Query query = parser.query();

        Assert.Equal(string.Empty, parser.Errors);
        Assert.Equal("changeset", query.ObjectName);
        Assert.Equal(10u, query.Limit);
        Assert.Equal("date", query.OrderByFieldName);
        Assert.Equal(OrderType.Desc, query.OrderByType);

        List<string> predicates = new List<string>();
        // GetPredicates is expected to flatten the and/or tree into source order, with the quotes
        // stripped from each value.
        foreach (Predicate predicate in query.Conditions.GetPredicates())
            predicates.Add(predicate.FieldName + predicate.Operator + predicate.Object1.QueryValue);

        Assert.Equal(new[] { "branch=main", "owner=me", "date>2020/01/01" }, predicates);
    }

    [Fact]
    public void MalformedFindQueryIsReportedInTheParserErrors()
    {
        QueryParser parser = BuildQueryParser("find changeset where name = 'x' limit");

        parser.query();

        // A limit with no number records an "expecting LONG" error instead of throwing.
        Assert.Contains("expecting LONG", parser.Errors);
    }

    /// <summary>
    /// Chains a string stream, the query lexer and a token stream into a parser ready for query().
    /// </summary>
    static QueryParser BuildQueryParser(string query)
    {
        return new QueryParser(new CommonTokenStream(
            new QueryLexer(new ANTLRStringStream(query))));
    }
}
