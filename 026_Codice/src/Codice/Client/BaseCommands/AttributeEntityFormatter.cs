/*
 * Turns a list of AttributeInfo objects into a string grid with one row per attribute. The
 * inherited RepObjectFormatter chain fills its columns first, and then the "name" column is
 * replaced with each attribute's Name.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeEntityFormatter : RepObjectFormatter
    {
        public AttributeEntityFormatter(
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
            // Every element of the result list must be an AttributeInfo when "name" is requested,
            // or this cast throws InvalidCastException.
            AttributeInfo attInfo = (AttributeInfo)obj;
            return attInfo.Name;
        }
    }
}
