/*
 * Declares a progress object whose description text can be read and set.
 */
using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public interface IFastUpdateProgress
    {
        string GetDescription();
        void SetDescription(string description);
    }
}
