/*
 * Checks one path at a time, and the check can be switched on or off.
 */
namespace Codice.Client.Common.FsNodeReaders
{
    public interface IIsRelevantNewChange
    {
        bool Check(string path);

        void Enable();
        void Disable();
    }
}
