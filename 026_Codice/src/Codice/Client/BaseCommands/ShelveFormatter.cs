/*
 * Formats shelves, which arrive as ChangesetInfo objects, into string rows. After the inherited
 * resolution it rewrites the shelveid and parent columns.
 */
using System;
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ShelveFormatter : RepObjectFormatter
    {
        public ShelveFormatter(
            RepositoryInfo repInfo,
            IList result,
            string[] fields,
            string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
        }

        public override string[][] Resolve()
        {
            // The inherited columns are filled first, and the cases below then overwrite their own
            // columns.
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "shelveid":
                        ResolveAllFieldInstances(i, ShelveIdResolver);
                        break;
                    case "parent":
                        ResolveAllFieldInstances(i, ParentIdResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        internal static string ShelveIdResolver(object obj)
        {
            ChangesetInfo shelve = (ChangesetInfo)obj;
            // The sign is dropped, so a ChangesetId of -12 is shown as shelve 12 and an id of 12
            // stays 12.
            return Math.Abs(shelve.ChangesetId).ToString();
        }

        string ParentIdResolver(object obj)
        {
            ChangesetInfo chInfo = (ChangesetInfo)obj;
            // Unlike the shelve id, the parent id keeps its sign.
            return chInfo.ParentId.ToString();
        }
    }
}
