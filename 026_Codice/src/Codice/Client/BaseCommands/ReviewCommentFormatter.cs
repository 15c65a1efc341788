/*
 * Formats review comments into a string table, adding reviewid, revisionid and location columns
 * after base.Resolve(). Each static resolver uses an 'as' cast and returns an empty string for
 * null or for any object that is not a ReviewCommentInfo.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ReviewCommentFormatter : RepObjectFormatter
    {
        public ReviewCommentFormatter(RepositoryInfo repInfo, IList result,
            string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) 
        {
        }

        public override string[][] Resolve()
        {
            // Runs before the loop, so the three cases below are written after the base pass.
            base.Resolve();

            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "reviewid":
                        ResolveAllFieldInstances(i, ReviewIdResolver);
                        break;
                    case "revisionid":
                        ResolveAllFieldInstances(i, RevisionIdResolver);
                        break;
                    case "location":
                        ResolveAllFieldInstances(i, LocationResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        static string ReviewIdResolver(object obj)
        {
            ReviewCommentInfo comment = obj as ReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.ReviewId.ToString();
        }

        static string RevisionIdResolver(object obj)
        {
            ReviewCommentInfo comment = obj as ReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.RevisionId.ToString();
        }

        static string LocationResolver(object obj)
        {
            ReviewCommentInfo comment = obj as ReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            // LocationSpec is passed through unchanged, so a null spec leaves a null cell.
            return comment.LocationSpec;
        }
    }
}
