/*
 * Turns a list of attribute realizations into a table of strings, one row per realization and one
 * column per requested field name. Resolve walks the field names and picks a resolver for each.
 * Plain fields read the realization itself. The src-prefixed fields read the realization's
 * SourceObject, so ids, dates, comments, owners and repository data come from the object the
 * attribute is applied to. Every result is written into the shared mSolvedFields grid, indexed by
 * object and then by field.
 */
using System;
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class AttributeFormatter : RepObjectFormatter
    {
        public AttributeFormatter(RepositoryInfo repInfo, IList result,
            string[] fields, String dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        public override string[][] Resolve()
        {
            for (int i = 0; i < mFields.Length; i++)
            {
                base.Resolve();

                // A field name that matches no case gets no resolver in this pass of the loop.
                switch (mFields[i])
                {
                    // Both 'name' and 'type' use NameResolver, so either column shows
                    // AttributeName.
                    case "name":
                    case "type":
                        ResolveAllFieldInstances(i, NameResolver);
                        break;
                    case "value":
                        ResolveAllFieldInstances(i, ValueResolver);
                        break;
                    case "id":
                        ResolveAllFieldInstances(i, IdResolver);
                        break;
                    // The src-prefixed cases reuse the ordinary resolvers but feed them
                    // SourceObject instead of the realization.
                    case "srcid":
                        ResolveAllFieldInstancesForSourceObject(i, IdResolver);
                        break;
                    case "srcdate":
                        ResolveAllFieldInstancesForSourceObject(i, DateResolver);
                        break;
                    case "srccomment":
                        ResolveAllFieldInstancesForSourceObject(i, CommentResolver);
                        break;
                    case "owner":
                        ResolveAllFieldInstances(i, OwnerResolver);
                        break;
                    case "srcowner":
                        ResolveAllFieldInstancesForSourceObject(i, OwnerResolver);
                        break;
                    case "srcrepid":
                        ResolveAllFieldInstancesForSourceObject(i, RepIdResolver);
                        break;
                    case "srcrepname":
                        ResolveAllFieldInstancesForSourceObject(i, RepNameResolver);
                        break;
                    case "srcrepserver":
                        ResolveAllFieldInstancesForSourceObject(i, RepServerResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string NameResolver(object obj)
        {
            AttributeRealizationInfo attrRealInfo = (AttributeRealizationInfo)obj;
            return attrRealInfo.AttributeName;
        }

        string ValueResolver(object obj)
        {
            AttributeRealizationInfo attrRealInfo = (AttributeRealizationInfo)obj;
            return attrRealInfo.Value;
        }

        /// <summary>
        /// Writes resolver(SourceObject) into column fieldIndex of row i for each entry of
        /// mObjects. An entry that is not an AttributeRealizationInfo fails the cast with
        /// InvalidCastException. For example, fields {"name","srcid"} put the source object's id in
        /// column 1 of every row.
        /// </summary>
        void ResolveAllFieldInstancesForSourceObject(
            int fieldIndex, FieldResolver resolver)
        {
            for (int i = 0; i < mObjects.Length; i++)
            {
                object objToResolve =
                    ((AttributeRealizationInfo)mObjects[i]).SourceObject;
                mSolvedFields[i][fieldIndex] = resolver(objToResolve);
            }
        }
    }
}
