/*
 * Base for revision specs that name their target by a path.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public abstract class PathBasedRevSpec : BaseRevSpec
    {
        public string path;
    }
}
