/*
 * Adds the comment, date and guid columns shared by repository objects to the grid built by
 * ObjectInRepFormatter. Its Resolve runs the base resolution and then overwrites those columns.
 * Subclasses call it before their own cases, so their columns win.
 */
using System.Collections;

using Codice.Client.BaseCommands.Formatters;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RepObjectFormatter : ObjectInRepFormatter
    {
        public RepObjectFormatter(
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
                    case "comment":
                        ResolveAllFieldInstances(i, CommentResolver);
                        break;
                    case "date":
                        ResolveAllFieldInstances(i, DateResolver);
                        break;
                    case "guid":
                        ResolveAllFieldInstances(i, GuidResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        protected string DateResolver(object obj)
        {
            // The inner Format builds a composite format string, escaping the braces. For example,
            // a date format of yyyy-MM-dd becomes "{0:yyyy-MM-dd}", which the outer Format then
            // applies to LocalTimeStamp.
            return string.Format(
                string.Format("{{0:{0}}}", mDateFormat),
                ((RepObjectInfo)obj).LocalTimeStamp);
        }

        protected string CommentResolver(object obj)
        {
            // Every object in the list must derive from RepObjectInfo, or the casts in these
            // resolvers throw.
            return ((RepObjectInfo)obj).Comment;
        }

        protected string GuidResolver(object obj)
        {
            return ((RepObjectInfo)obj).GUID.ToString();
        }
    }
}
