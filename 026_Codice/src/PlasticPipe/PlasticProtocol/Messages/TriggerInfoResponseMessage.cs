namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// A single trigger, or null.
    /// </summary>
    public class TriggerInfoResponseMessage : TriggerInfoMessage
    {
    }
}
