/*
 * Declares a workspace-wide writable check and setting read-only attributes on one file path.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public interface IReadonlySetter
    {
        bool IsAllWorkspaceWritable();
        void SetReadOnlyAttributes(string filePath);
    }
}
