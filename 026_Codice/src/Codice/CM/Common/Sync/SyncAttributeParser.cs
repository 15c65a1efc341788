/*
 * Turns a SyncRepositoryMapping into a "guid|repspec|url" string and parses such a string back.
 * Parsing throws CmException with SYNC_ATTRIBUTE_UNPARSEABLE on empty input, an invalid GUID or a
 * missing separator.
 */
using System;

namespace Codice.CM.Common.Sync
{
    public static class SyncAttributeParser
    {
        const char SEPARATOR = '|';

        public static string Serialize(SyncRepositoryMapping mapping)
        {
            return mapping.RepositoryGuid.ToString() + SEPARATOR + mapping.RepSpec + SEPARATOR + mapping.Url;
        }

        public static SyncRepositoryMapping Parse(string data)
        {
            if (string.IsNullOrEmpty(data))
                throw new CmException("SYNC_ATTRIBUTE_UNPARSEABLE");

            SyncRepositoryMapping mapping = new SyncRepositoryMapping();

            int separatorIndex = data.IndexOf(SEPARATOR);
            if (separatorIndex == -1)
                throw new CmException("SYNC_ATTRIBUTE_UNPARSEABLE");

            mapping.RepositoryGuid = ParseGuid(data.Substring(0, separatorIndex));

            // The repository spec must contain '@'. Its closing separator is the first '|' after
            // the first '@', and everything after that is the URL, which may itself contain '|'.
            // For example, with G a valid GUID, "G|rep@srv|a|b" gives spec "rep@srv" and URL
            // "a|b".
            int repoName = data.IndexOf("@");
            if (repoName == -1)
                throw new CmException("SYNC_ATTRIBUTE_UNPARSEABLE");

            int repoSeparator = data.IndexOf(SEPARATOR, repoName + 1);
            if (repoSeparator == -1)
                throw new CmException("SYNC_ATTRIBUTE_UNPARSEABLE");

            mapping.RepSpec = data.Substring(separatorIndex + 1, repoSeparator - separatorIndex - 1);
            mapping.Url = data.Substring(repoSeparator + 1);

            return mapping;
        }

        static Guid ParseGuid(string guid)
        {
            try
            {
                // Any exception from GUID parsing is replaced by the same CmException.
                return new Guid(guid);
            }
            catch
            {
                throw new CmException("SYNC_ATTRIBUTE_UNPARSEABLE");
            }
        }
    }
}
