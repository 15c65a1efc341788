using System;

namespace Codice.Client.BaseCommands
{
    public static class PlasticNetworkShare
    {
        public static bool IsNetworkSharePath(string path)
        {
            // Must contain at least 5 characters: 3 for the server name, 
            // 1 for the shared folder name and 1 for the rest of the path.
            const int MIN_LENGTH = 5;

            // Has to begin with '\\' but must not be a long path ('\\?\...')
            const int MARK_TO_ESCAPE_LONG_PATH = 3;

            // Rejects anything starting with three separators, and also excludes "\\?\" long
            // paths by checking the third character.
            if (path.Length <= MIN_LENGTH || 
                path[0] != PATH_DELIMITER ||
                path[1] != PATH_DELIMITER ||
                path[2] == PATH_DELIMITER ||
                path[2] == '?')
                return false;

            // The search starts after the leading "\\" so the separator found ends the server
            // name; a following name segment must exist and must not begin with another separator.
            int separatorIdx = path.IndexOf(PATH_DELIMITER, MARK_TO_ESCAPE_LONG_PATH);

            if (separatorIdx == NOT_FOUND ||
                separatorIdx >= path.Length - 1 || 
                path[separatorIdx + 1] == PATH_DELIMITER)
                return false;

            return true;
        }

        const char PATH_DELIMITER = '\\';
        const int NOT_FOUND = -1;
    }
}
