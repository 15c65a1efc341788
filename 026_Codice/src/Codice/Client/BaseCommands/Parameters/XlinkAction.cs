namespace Codice.Client.BaseCommands.Parameters
{
    /// <summary>
    /// Invalid comes first, so it is the value of a default or unset XlinkAction.
    /// </summary>
    public enum XlinkAction
    {
        Invalid,
        Create,
        Edit,
        CsetEdit,
        AddRules,
        DeleteRules,
        Show
    }
}
