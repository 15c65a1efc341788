/*
 * Declares an interface that turns a Predicate into SQL text and a branch data interface whose
 * name is settable while both ids are read-only.
 */
using System;

using Codice.CM.Common.Tree;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Merge;

namespace Codice.CM.Common
{
    public interface IQueryProvider
    {
        string ResolvePredicateToSqlForm(Predicate predicate);
    }

    public interface IBranchNameResolverData
    {
        string BranchName { get; set; }

        long ParentBranchId { get; }

        long BranchId { get; }
    }
}
