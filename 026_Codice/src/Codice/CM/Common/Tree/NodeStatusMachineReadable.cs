/*
 * Maps a changed node's status to a short code: AD added, CH copied or normal, DE deleted, MV
 * either end of a move, N/A otherwise. The private constructor blocks instances.
 */
namespace Codice.CM.Common.Tree
{
    public class NodeStatusMachineReadable
    {
        NodeStatusMachineReadable()
        {
        }

        public static string GetReadableStatus(ChangedNode chNode)
        {
            switch (chNode.Status)
            {
                case TreeNodeStatus.Added:
                    return "AD";
                case TreeNodeStatus.Copied:
                case TreeNodeStatus.Normal:
                    return "CH";
                case TreeNodeStatus.Deleted:
                    return "DE";
                case TreeNodeStatus.MovedSrc:
                case TreeNodeStatus.MovedDst:
                    return "MV";
                default:
                    return "N/A";
            }
        }
    }
}
