/*
 * Turns links found by a query into text rows: the base formatter resolves the common fields, then
 * each "name" column takes every link's name.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Formats the links a query finds: the common repository object fields and the name.
    /// </summary>
    public class LinkFormatter : RepObjectFormatter
    {
        public LinkFormatter(
            RepositoryInfo repInfo, IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        public override string[][] Resolve()
        {
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                if (mFields[i] == "name")
                    ResolveAllFieldInstances(i, NameResolver);
            }

            return mSolvedFields;
        }

        static string NameResolver(object obj)
        {
            // Each result object must be a LinkInfo; any other type makes this cast throw.
            return ((LinkInfo)obj).Name;
        }
    }
}
