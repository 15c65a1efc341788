namespace PlasticGui.WorkspaceWindow.Items.LockRules
{
    /// <summary>
    /// Asks the user for the lock rule to add for a server path; the GUI implements it.
    /// </summary>
    public interface IGetLockRuleDataDialog
    {
        LockRuleData GetLockRuleData(string serverPath);
    }
}
