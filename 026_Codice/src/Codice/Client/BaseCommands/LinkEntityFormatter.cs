/*
 * Turns a list of LinkInfo objects into a string grid with one row per link. The inherited
 * resolution fills its columns first, and then the "name" column is replaced with each link's
 * Name.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class LinkEntityFormatter : RepObjectFormatter
    {
        public LinkEntityFormatter(
            RepositoryInfo repInfo,
            IList result,
            string[] fields,
            string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        public override string[][] Resolve()
        {
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "name":
                        ResolveAllFieldInstances(i, NameResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string NameResolver(object obj)
        {
            // Throws InvalidCastException if the result list holds anything other than LinkInfo
            // objects.
            LinkInfo linkInfo = (LinkInfo)obj;
            return linkInfo.Name;
        }
    }
}
