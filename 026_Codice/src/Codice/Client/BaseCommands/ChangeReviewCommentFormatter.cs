/*
 * Formats code review comments as a string table. base.Resolve() runs first. Then each requested
 * field that names a comment property is filled column by column from CodeReviewCommentInfo. Every
 * resolver uses an 'as' cast and returns an empty string when the object is null or of another
 * type, so a mixed list yields blank cells instead of exceptions. Numeric ids are printed with
 * ToString, and the comment type is printed in lower case.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ChangeReviewCommentFormatter : RepObjectFormatter
    {
        public ChangeReviewCommentFormatter(RepositoryInfo repInfo, IList result,
            string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat) 
        {
        }

        public override string[][] Resolve()
        {
            // Called once, before the field loop, so the cells set by the cases below are written
            // after it.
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
                    // 'parent' prints ParentCommentId as a plain number.
                    case "parent":
                        ResolveAllFieldInstances(i, ParentResolver);
                        break;
                    case "type":
                        ResolveAllFieldInstances(i, TypeResolver);
                        break;
                    case "changeset":
                        ResolveAllFieldInstances(i, ChangesetResolver);
                        break;
                    case "appliedinchangeset":
                        ResolveAllFieldInstances(i, AppliedInChangesetResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        /// <summary>
        /// Static, because it needs no formatter state, only the object passed in.
        /// </summary>
        static string ReviewIdResolver(object obj)
        {
            CodeReviewCommentInfo comment = obj as CodeReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.ReviewId.ToString();
        }

        static string RevisionIdResolver(object obj)
        {
            CodeReviewCommentInfo comment = obj as CodeReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.RevisionId.ToString();
        }

        static string LocationResolver(object obj)
        {
            CodeReviewCommentInfo comment = obj as CodeReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.LocationSpec;
        }

        static string ParentResolver(object obj)
        {
            CodeReviewCommentInfo comment = obj as CodeReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.ParentCommentId.ToString();
        }

        static string TypeResolver(object obj)
        {
            CodeReviewCommentInfo comment = obj as CodeReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            // Prints the enum member's name in lower case, using the current culture's rules,
            // since ToLower() is called without a culture.
            return comment.Type.ToString().ToLower();
        }

        static string ChangesetResolver(object obj)
        {
            CodeReviewCommentInfo comment = obj as CodeReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.ChangesetId.ToString();
        }

        /// <summary>
        /// 'changeset' and 'appliedinchangeset' are separate ids, and each prints its own property.
        /// </summary>
        static string AppliedInChangesetResolver(object obj)
        {
            CodeReviewCommentInfo comment = obj as CodeReviewCommentInfo;

            if (comment == null)
                return string.Empty;

            return comment.AppliedInChangesetId.ToString();
        }
    }
}
