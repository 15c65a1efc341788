namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Request to store a changed trigger.
    /// </summary>
    public class UpdateTriggerMessage : TriggerInfoMessage
    {
    }
}
