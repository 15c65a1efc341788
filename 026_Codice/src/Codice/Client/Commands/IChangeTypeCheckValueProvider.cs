/*
 * Maps a set of change types to a default checked value.
 */
namespace Codice.Client.Commands
{
    public interface IChangeTypeCheckValueProvider
    {
        bool GetDefaultCheckedValue(ChangeTypes changeTypes);
    }
}
