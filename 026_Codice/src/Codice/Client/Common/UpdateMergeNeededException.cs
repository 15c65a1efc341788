/*
 * Merge-needed exception that can only be created through the static Build methods, because both
 * constructors are private.
 */
namespace Codice.Client.Common
{
    public class UpdateMergeNeededException : CmClientException
    {
        public static UpdateMergeNeededException Build(
            string exceptionKey)
        {
            return new UpdateMergeNeededException(exceptionKey);
        }

        /// <summary>
        /// Uses the fixed key UPDATE_MERGE_NEEDED and passes the changeset id as the only message
        /// argument.
        /// </summary>
        public static UpdateMergeNeededException Build(
            long srcCsetId)
        {
            return new UpdateMergeNeededException("UPDATE_MERGE_NEEDED", srcCsetId);
        }

        private UpdateMergeNeededException(
            string exceptionKey,
            long srcCsetId)
            : base(exceptionKey, new object[] { srcCsetId })
        { }

        private UpdateMergeNeededException(
            string exceptionKey)
            : base(exceptionKey)
        { }
    }
}
