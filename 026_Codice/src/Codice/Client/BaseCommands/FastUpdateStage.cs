/*
 * Names the stages of a fast update that its progress announces.
 */
namespace Codice.Client.BaseCommands
{
    public enum FastUpdateStage
    {
        CalculatingChanges,
        CompilingInfo,
        ApplyingChanges,
        Cancelling,
        Finished
    }
}
