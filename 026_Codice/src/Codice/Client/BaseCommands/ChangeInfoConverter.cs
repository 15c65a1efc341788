
/*
 * Identity conversion: each ChangeInfo goes back unchanged to the generic applier and dependency
 * finder.
 */
namespace Codice.Client.BaseCommands
{
    public class ChangeInfoConverter : IChangeInfoConverter<ChangeInfo>
    {
        public ChangeInfo Convert(ChangeInfo change)
        {
            return change;
        }
    }
}
