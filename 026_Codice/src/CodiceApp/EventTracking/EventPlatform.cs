/*
 * The platform a tracked event came from: Windows, Mac or Linux.
 */
namespace CodiceApp.EventTracking
{
    public enum EventPlatform
    {
        Windows,
        Mac,
        Linux
    }
}
