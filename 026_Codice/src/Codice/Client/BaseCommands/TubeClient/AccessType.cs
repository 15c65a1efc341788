/*
 * Flags for pull and push access; None means neither.
 */
using System;

namespace Codice.Client.BaseCommands.TubeClient
{
    [Flags]
    public enum AccessType
    {
        None = 0,
        Pull = 0x1,
        Push = 0x2
    }
}
