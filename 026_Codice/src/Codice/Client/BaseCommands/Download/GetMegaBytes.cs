/*
 * Converts bytes to megabytes by dividing by 1024 twice; 1048576 bytes gives 1.0.
 */
namespace Codice.Client.BaseCommands.Download
{
    internal class GetMegaBytes
    {
        internal static float FromBytes(long bytes)
        {
            if (bytes == 0)
                return 0.0f;

            return ((float)bytes)/1024/1024;
        }
    }
}
