/*
 * Item spec: a path, or an item id where -1 means unset.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class ItemSpec : RepObjectSpec
    {
        public string path;
        public long itemId = -1;
    }
}
