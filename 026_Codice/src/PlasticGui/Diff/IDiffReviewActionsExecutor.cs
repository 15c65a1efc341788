using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public interface IDiffReviewActionsExecutor
    {
        /// <summary>
        /// path identifies the item inside the review data. bLocalData flags local data.
        /// </summary>
        void Revert(CodeReviewData data, string path, bool bLocalData);
    }
}
