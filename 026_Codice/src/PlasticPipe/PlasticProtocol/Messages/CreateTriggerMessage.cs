namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Request to create a trigger.
    /// </summary>
    public class CreateTriggerMessage : TriggerInfoMessage
    {
    }
}
