using System.Collections.Generic;

namespace Codice.Client.Common
{
    /// <summary>
    /// Interface to implement in order to provide a way to register commands. 
    /// Mostly focused into defining command modules that can be loaded from plugins.
    /// </summary>
    public interface ICommandModule
    {
        /// <summary>
        /// Modules add their entries to the shared dictionary, keyed by name.
        /// </summary>
        void RegisterCommands(Dictionary<string, CommandWithName> commands);
    }
}
