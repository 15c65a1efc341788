/*
 * Declares turning a change of any type T into a ChangeInfo.
 */
namespace Codice.Client.BaseCommands
{
    public interface IChangeInfoConverter<T>
    {
        ChangeInfo Convert(T change);
    }
}
