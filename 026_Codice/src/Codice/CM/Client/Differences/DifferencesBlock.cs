/*
 * Mutable record of a block's base and compare position bounds plus its differences; the
 * constructor sets every bound to -1 and starts with an empty DiffCollection.
 */
namespace Codice.CM.Client.Differences
{
    public class DifferencesBlock
    {
        public int InitialBasePosition;
        public int EndBasePosition;

        public int InitialComparePosition;
        public int EndComparePosition;

        public DiffCollection Differences;

        public DifferencesBlock()
        {
            InitialBasePosition = -1;
            InitialComparePosition = -1;

            EndBasePosition = -1;
            EndComparePosition = -1;

            Differences = new DiffCollection();
        }
    }
}
