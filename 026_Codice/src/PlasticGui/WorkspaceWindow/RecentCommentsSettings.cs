/*
 * Keeps a list of recent comments for each workspace and view, most recent first. It is stored in
 * a config section named by the workspace GUID, under a lowercased "<view>.recentcomments" key,
 * with entries joined by a separator string. SaveRecentComment reads the list already trimmed,
 * moves or inserts the message at the front, trims it again to historySize, and saves. Nothing is
 * written when the message is already first.
 */
using System.Collections.Generic;

using Codice.Utils;
using Codice.Client.Common;

namespace PlasticGui.WorkspaceWindow
{
    public static class RecentCommentsSettings
    {
        public static List<string> GetRecentComments(
            string configFile,
            string viewName,
            System.Guid wkId,
            int historySize)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile,wkId.ToString());

            // The setting is a single string, and splitting on MESSAGE_SEPARATOR turns it back
            // into entries; a comment that contains the separator would split into several
            // entries.
            List<string> list = ConvertSetting.ToList(section.GetString(
                GetRecentCommentsSettings(viewName)),MESSAGE_SEPARATOR);

            return FitHistorySize(list,historySize);
        }

        public static int GetRecentCommentsCount(
            string configFile,
            string viewName,
            System.Guid wkId)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            List<string> list = ConvertSetting.ToList(section.GetString(
                GetRecentCommentsSettings(viewName)), MESSAGE_SEPARATOR);

            // This counts every stored entry without trimming to any history size.
            return list.Count;
        }

        public static void SaveRecentComment(
            string configFile,
            string viewName,
            System.Guid wkId,
            int historySize,
            string message)
        {
            List<string> recentComments = GetRecentComments(
                configFile,
                viewName,
                wkId,
                historySize);

            // This early return avoids rewriting and saving the file when the newest comment is
            // repeated.
            if (!ListMustBeUpdated(recentComments,message))
                return;

            // After an insertion the list can hold historySize + 1 entries. For example, with a
            // size of 3, [a,b,c] plus d becomes [d,a,b,c], which is trimmed to [d,a,b].
            List<string> fittedList = FitHistorySize(recentComments,historySize);

            ConfigurationManager.SetEntry(
                configFile,wkId.ToString(),
                GetRecentCommentsSettings(viewName),
                ConvertSetting.ToString(fittedList,MESSAGE_SEPARATOR));

            ConfigurationManager.Save(configFile);
        }

        static List<string> FitHistorySize(List<string> list, int historySize)
        {
            // A historySize of zero yields an empty list, so nothing is kept.
            List<string> result = new List<string>(historySize);

            for (int i = 0; i < list.Count; i++)
            {
                if (i >= historySize)
                    break;

                result.Add(list[i]);
            }

            return result;
        }

        static bool ListMustBeUpdated(List<string> recentMessages, string message)
        {
            if (recentMessages.IndexOf(message) == 0)
                return false;

            // An existing entry is moved rather than duplicated: saving b into [a,b,c] gives
            // [b,a,c].
            if (recentMessages.Contains(message))
                recentMessages.Remove(message);

            recentMessages.Insert(0, message);

            return true;
        }

        static string GetRecentCommentsSettings(string viewName)
        {
            // For example, "PendingChanges" becomes the key "pendingchanges.recentcomments", so
            // view names that differ only by case share one entry.
            return string.Format(RecentCommentsSetting, viewName).ToLowerInvariant();
        }

        const string RecentCommentsSetting = "{0}.recentcomments";
        const string MESSAGE_SEPARATOR = "_@#@_";
    }
}
