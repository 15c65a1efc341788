/*
 * Turns transferred bytes against a total into a whole percent for a progress bar, clamped to
 * 1..100; a zero total gives 1.
 */
namespace PlasticGui.WorkspaceWindow
{
    public static class GetProgressBarPercent
    {
        public static int ForTransfer(
            long transferred,
            long totalSize)
        {
            if (totalSize == 0)
                return 1;

            // Integer division truncates, so 5 of 1000 gives 0, which the next check raises to 1.
            int progressPercent = (int)((transferred * 100) / totalSize);

            if (progressPercent < 1)
                return 1;

            if (progressPercent > 100)
                return 100;

            return progressPercent;
        }
    }
}
