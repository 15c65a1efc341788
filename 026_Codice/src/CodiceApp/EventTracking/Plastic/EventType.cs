/*
 * The category of a tracked event, stored as a short, with Unknown as zero.
 */
namespace CodiceApp.EventTracking.Plastic
{
    public enum EventType : short
    {
        Unknown = 0,
        Exception = 1,
        Warning = 2,
        Use = 3
    }
}
