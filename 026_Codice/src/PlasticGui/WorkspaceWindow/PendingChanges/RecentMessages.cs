/*
 * Keeps a most-recent-first list of messages in a config file. Each subclass sets its own file
 * name and takes its size from CommentsHistorySize. The file stores each message followed by a
 * separator. Reading splits on it, drops blank entries and keeps at most mHistorySize items.
 * SaveMessage reloads the list and puts the message first, removing any earlier copy. It then
 * rewrites the whole file truncated to the history size, and writes nothing when the message is
 * already first.
 */
using System;
using System.IO;
using System.Collections;

using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public abstract class RecentMessages
    {
        public IList GetRecentMessages()
        {
            string fullPath = ConfigFileLocation.GetConfigFilePath(mConfigFile);

            ArrayList result = new ArrayList();
            if (!File.Exists(fullPath))
                return result;

            string content = GetFileContent(fullPath);

            if (content == null || content == string.Empty)
                return result;

            // Turns the multi-character separator into a single character so that String.Split
            // with a char array can split on it.
            content = content.Replace(MESSAGE_SEPARATOR, SPLIT_CHARACTER.ToString());
            string[] messages = content.Split(new char[] { SPLIT_CHARACTER });

            foreach (string message in messages)
            {
                // The separator after the last message leaves a trailing empty piece, which this
                // check drops together with whitespace-only entries.
                if (message == null || message == string.Empty || message.Trim() == string.Empty)
                    continue;

                result.Add(message);
            }

            return FitHistorySize(result);
        }

        public void SaveMessage(string message)
        {
            if (message == null || message == string.Empty)
                return;

            IList recentMessages = GetRecentMessages();

            if (!ListMustBeUpdated(recentMessages, message))
                return;

            // Passing false overwrites the file instead of appending, so the list written here
            // replaces all earlier content.
            TextWriter writer = new StreamWriter(
                ConfigFileLocation.GetConfigFilePath(mConfigFile), false);
            try
            {
                for (int i = 0; i < recentMessages.Count; i++)
                {
                    if (i >= mHistorySize)
                        break;

                    writer.Write(recentMessages[i] + MESSAGE_SEPARATOR);
                }
            }
            finally
            {
                writer.Close();
            }
        }

        bool ListMustBeUpdated(IList recentMessages, string message)
        {
            // For example, with [b, a, c], saving a gives [a, b, c], while saving b changes
            // nothing and writes nothing.
            if (recentMessages.IndexOf(message) == 0)
                return false;

            if (recentMessages.Contains(message))
                recentMessages.Remove(message);

            recentMessages.Insert(0, message);

            return true;
        }

        IList FitHistorySize(IList list)
        {
            ArrayList result = new ArrayList();

            for (int i = 0; i < list.Count; i++)
            {
                // A history size of zero or less gives an empty list.
                if (i >= mHistorySize)
                    break;

                result.Add(list[i]);
            }

            return result;
        }

        string GetFileContent(string filename)
        {
            TextReader reader = new StreamReader(filename);

            try
            {
                return reader.ReadToEnd();
            }
            finally
            {
                reader.Close();
            }
        }

        protected int mHistorySize;
        protected string mConfigFile;

        const string MESSAGE_SEPARATOR = "_@#@_";
        private const char SPLIT_CHARACTER = '\a';
    }

    public class CheckinRecentMessages : RecentMessages
    {
        public CheckinRecentMessages()
        {
            mConfigFile = RECENT_MESSAGES_CONFIG_FILE;
            mHistorySize = PlasticGuiConfig.Get().Configuration.CommentsHistorySize;
        }

        const string RECENT_MESSAGES_CONFIG_FILE = "comments.history.conf";
    }


      public class BranchRecentMessages : RecentMessages
    {
         public BranchRecentMessages()
        {
            mConfigFile = RECENT_MESSAGES_CONFIG_FILE;
            mHistorySize = PlasticGuiConfig.Get().Configuration.CommentsHistorySize;
        }

        const string RECENT_MESSAGES_CONFIG_FILE = "branchcomments.history.conf";
    }
}
