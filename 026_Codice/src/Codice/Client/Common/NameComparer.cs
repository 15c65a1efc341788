/*
 * Exposes PathHelper name equality, which follows the current case rule, as INameComparer.
 */
using Codice.CM.Common.Tree;

namespace Codice.Client.Common
{
    public class NameComparer : INameComparer
    {
        public bool IsSameName(string nameA, string nameB)
        {
            return PathHelper.IsSameName(nameA, nameB);
        }
    }
}
