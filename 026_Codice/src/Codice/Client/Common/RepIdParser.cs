/*
 * Parses a repository id string into a RepId. The string is either a bare number such as "12" or a
 * "repository_module" pair such as "12_3". RepId.Invalid comes back when a part is not an unsigned
 * integer.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class RepIdParser
    {
        public static RepId FromString(string strRepId)
        {
            if (strRepId.IndexOf('_') == -1)
                return ParseRepository(strRepId);

            return ParseRepositoryModule(strRepId);
        }

        static RepId ParseRepository(string strRepId)
        {
            uint uId = 0;

            if (!uint.TryParse(strRepId, out uId))
                return RepId.Invalid;

            return new RepId(uId);
        }

        static RepId ParseRepositoryModule(string strRepId)
        {
            string[] data = strRepId.Split('_');

            if (data == null || data.Length == 0)
                return RepId.Invalid;

            uint uId;
            if (!uint.TryParse(data[0], out uId))
                return RepId.Invalid;

            uint uModuleId;
            // Text after a second underscore is ignored, so "12_3_9" gives id 12 and module 3,
            // while "12_" fails here because its second part is empty.
            if (!uint.TryParse(data[1], out uModuleId))
                return RepId.Invalid;

            return new RepId { Id = uId, ModuleId = uModuleId };
        }
    }
}
