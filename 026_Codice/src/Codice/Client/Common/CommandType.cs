using System;

namespace Codice.Client.Common
{
    /// <summary>
    /// Flags that define the type of a command.
    /// </summary>
    [Flags]
    public enum CommandType
    {
        None = 0,
        Essential = 1,
        Additional = 2,
        Administrative = 4,
        Security = 8,
        Automation = 16,

        /// <summary>
        /// All is 31, which is every flag above it combined.
        /// </summary>
        All = Essential | Additional | Administrative | Security |
              Automation,
    }
}
