using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Formatters
{
    /// <summary>
    /// Returns the revision of the object at an index of the list being formatted.
    /// </summary>
    public delegate RevisionInfo GetRevisionInfoToResolveDelegate(int index);
}
