using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Formats the merges a query finds with the fields every repository object has.
    /// </summary>
    public class MergeFormatter : RepObjectFormatter
    {
        public MergeFormatter(
            RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }
    }
}
