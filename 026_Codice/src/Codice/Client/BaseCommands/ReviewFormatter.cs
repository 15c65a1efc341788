/*
 * Formats code reviews into a string table with title, assignee, status, target and targettype
 * columns, added after base.Resolve(). Each resolver returns an empty string for null or
 * non-review objects. Assignee ids are turned into user names through the default server, and
 * status ids into localized text. Changeset targets are split into changesets and shelves by the
 * sign of TargetId, which TargetResolver and TargetTypeResolver read in step.
 */
using System;
using System.Collections;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ReviewFormatter : RepObjectFormatter
    {
        public ReviewFormatter(RepositoryInfo repInfo, IList result,
            string[] fields, string dateFormat)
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
                    case "title":
                        ResolveAllFieldInstances(i, TitleResolver);
                        break;
                    case "assignee":
                        ResolveAllFieldInstances(i, AssigneeResolver);
                        break;
                    case "status":
                        ResolveAllFieldInstances(i, StatusResolver);
                        break;
                    case "target":
                        ResolveAllFieldInstances(i, TargetResolver);
                        break;
                    case "targettype":
                        ResolveAllFieldInstances(i, TargetTypeResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        string TitleResolver(object obj)
        {
            ReviewInfo review = obj as ReviewInfo;
                
            if (review == null)
                return string.Empty;
                    
            return review.Title;
        }
    
        string AssigneeResolver(object obj)
        {
            ReviewInfo review = obj as ReviewInfo;
            
            // A missing assignee gives an empty cell without any server lookup.
            if ((review == null) || (review.Assignee == null))
                return string.Empty;
                    
            // Any exception from the name lookup falls back to the assignee's raw Data, so a
            // lookup error does not stop formatting.
            try
            {
                return UserInfo.Get().GetNameFromSeidOnDefaultServer(review.Assignee);
            }
            catch 
            {
                return review.Assignee.Data;
            }
        }
    
        string StatusResolver(object obj)
        {
            ReviewInfo review = obj as ReviewInfo;
                
            if (review == null)
                return string.Empty;
                    
            // The localized status is returned as is; an unrecognised id yields
            // an empty string.
            return TranslateStatus(review.StatusId);
        }
        
        /// <summary>
        /// Only UnderReview, Reviewed and ReworkRequired map to localized strings; any other id
        /// falls through to the empty string.
        /// </summary>
        string TranslateStatus(int reviewStatusId)
        {
            if (reviewStatusId == (int)CodeReviewStatus.UnderReview)
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ReviewStatusUnderReview);
            else if (reviewStatusId == (int)CodeReviewStatus.Reviewed)
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ReviewStatusReviewed);
            else if (reviewStatusId == (int)CodeReviewStatus.ReworkRequired)
                return BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ReviewStatusReworkRequired);
            
            return string.Empty;
        }
        
        static string TargetResolver(object obj)
        {
            ReviewInfo review = obj as ReviewInfo;
                
            if (review == null)
                return string.Empty;
                
            // Non-changeset targets keep their raw id behind an 'id:' prefix, so a target id 7
            // prints 'id:7'.
            if (review.TargetType != ObjectType.ChangeSet)
                return "id:" + review.TargetId;

            // positive changesets = changeset ; negative = shelve
            return Math.Abs(review.TargetId).ToString();
        }
    
        string TargetTypeResolver(object obj)
        {
            ReviewInfo review = obj as ReviewInfo;
            
            if (review == null)
                return string.Empty;
                    
            switch (review.TargetType)
            {
                case ObjectType.Branch:
                    return "Branch";
                case ObjectType.ChangeSet:
                    // Zero and negative ids count as Shelve: 12 gives 'Changeset' and -12 gives
                    // 'Shelve'.
                    return review.TargetId > 0 ? "Changeset" : "Shelve";
                default:
                    // Any other target type prints its enum name.
                    return review.TargetType.ToString();
            }
        }
    }
}
