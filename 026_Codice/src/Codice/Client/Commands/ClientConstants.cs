/*
 * Holds client-wide limits; the comment limit of 32767 is the largest value of a signed 16-bit
 * integer.
 */
namespace Codice.Client.Commands
{
    public class ClientConstants
    {
        public const int COMMENT_MAX_LENGTH = 32767;
    }
}
