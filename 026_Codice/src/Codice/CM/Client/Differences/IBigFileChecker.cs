/*
 * Decides, from a size given as a long, whether a file counts as big.
 */
namespace Codice.CM.Client.Differences
{
    public interface IBigFileChecker
    {
        bool IsBigFile(long size);
    }
}
