namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Request to delete a trigger.
    /// </summary>
    public class DeleteTriggerMessage : TriggerInfoMessage
    {
    }
}
