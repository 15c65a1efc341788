using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A change and the changes it depends on, which must go with it.
    /// </summary>
    public class ChangeDependencies<T>
    {
        public ChangeDependencies(T change)
        {
            Change = change;
        }

        public readonly T Change;
        public readonly List<T> Dependencies = new List<T>();
    }
}
