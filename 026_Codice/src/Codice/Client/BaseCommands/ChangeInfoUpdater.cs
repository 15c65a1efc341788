
/*
 * Update step that does nothing, leaving each ChangeInfo as it was.
 */
namespace Codice.Client.BaseCommands
{
    public class ChangeInfoUpdater : IChangeUpdater<ChangeInfo>
    {
        public void UpdateChange(ChangeInfo change)
        {
        }
    }
}
