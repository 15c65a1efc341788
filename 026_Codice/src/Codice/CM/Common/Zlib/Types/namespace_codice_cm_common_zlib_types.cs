/*
 * Mirrors zlib's return codes and compression levels with the same numbers, and declares a
 * compression interface shaped after zlib's compress, compress2 and uncompress calls.
 */
namespace Codice.CM.Common.Zlib.Types
{
    //
    // Enum Definitions
    //

    public enum ZLibError
    {
        Z_OK = 0,
        Z_STREAM_END = 1,
        Z_NEED_DICT = 2,
        Z_ERRNO = -1,
        Z_STREAM_ERROR = -2,
        Z_DATA_ERROR = -3,
        Z_MEM_ERROR = -4,
        Z_BUF_ERROR = -5,
        Z_VERSION_ERROR = -6
    }

    public enum ZLibCompressionLevel
    {
        Z_NO_COMPRESSION = 0,
        Z_BEST_SPEED = 1,
        Z_BEST_COMPRESSION = 9,
        Z_DEFAULT_COMPRESSION = -1
    }

    //
    // Interface Definitions
    //

    public interface IZLibCompression
    {
        string ZlibVersion();

        /// <summary>
        /// As in zlib, the ref length goes in as the capacity of dest and comes back as the number
        /// of bytes written.
        /// </summary>
        ZLibError Compress(byte[] dest, ref int destLength, byte[] source, int sourceLength);
        ZLibError Compress2(byte[] dest, ref int destLength, byte[] source, int sourceLength, ZLibCompressionLevel level);

        ZLibError Uncompress(byte[] dest, ref int destLen, byte[] source, int sourceLen);
    }
}
