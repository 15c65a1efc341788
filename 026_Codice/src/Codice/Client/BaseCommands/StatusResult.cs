/*
 * Plain data holder pairing a path with its Status in public fields.
 */
using Codice.Client.Commands;
namespace Codice.Client.BaseCommands
{
    public class StatusResult
    {
        public string Path;
        public Status State;
    }
}
