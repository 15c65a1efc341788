/*
 * Keeps usage counters for the GUI help. For each named GUI event it keeps a running count and a
 * last timestamp. For each workspace path it keeps the last true/false result and timestamp of
 * named conditions. All values are stored as ordered lists of name/value string fields. An
 * instance comes only from InitFromFile or BuildEmpty, because the private constructor leaves both
 * collections null. The Add and Get methods share one lock and set a dirty flag on change.
 * SaveToFile writes through GuiHelpEventsStorage only when that flag is set, after dropping
 * workspace conditions not refreshed for seven days. GuiHelpEventsStorage reads and writes a text
 * file with a [gui] section and one [workspace path] section per workspace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Codice.Client.Common;
using Codice.Utils;
using Codice.LogWrapper;
using System.Threading;


namespace PlasticGui.Help
{
    /// <summary>
    /// A completely independent class used to store/calculate guihelp events.
    /// </summary>
    /// <remarks>
    /// This class has its own domain: 
    /// - tracks how many times a gui action has occurred
    /// - tracks how many times a workspace condition gets fulfilled
    /// </remarks>
    public class GuiHelpEvents
    {
        /// <summary>
        /// One named record. Lookups return the first record whose Name matches exactly, and the
        /// add paths reuse that record, so Add calls never create duplicates.
        /// </summary>
        internal class Event
        {
            public string Name;
            /// <summary>
            /// Fields keep insertion order, which is also the order in which they are written to
            /// the file.
            /// </summary>
            public List<EventField> Fields = new List<EventField>();
        }

        /// <summary>
        /// A name/value pair whose value is kept as text and converted on read: "count" holds a
        /// decimal integer, "found" holds "true" or "false", and "last" holds a formatted
        /// timestamp.
        /// </summary>
        internal class EventField
        {
            public string Name;
            public string Value;
        }

        const String COUNT = "count";
        const string LAST = "last";
        const string FOUND = "found";
        /// <summary>
        /// Guards mGuiEvents, mWorkspaceConditions and mbIsDirty; every public instance method and
        /// SaveToFile take this lock.
        /// </summary>
        object mLock = new object();
        /// <summary>
        /// Events of the [gui] section, each given a count field and a last field by AddGuiEvent.
        /// </summary>
        List<Event> mGuiEvents;
        /// <summary>
        /// Maps a workspace path to its condition records, each with a found field and a last
        /// field. When loaded from file, the dictionary uses PathHelper.GetPathSorter() as its key
        /// comparer; BuildEmpty creates one with the default string comparer.
        /// </summary>
        Dictionary<string, List<Event>> mWorkspaceConditions;
        /// <summary>
        /// Set by every Add call and cleared by SaveToFile, so repeated saves without changes do no
        /// file I/O.
        /// </summary>
        bool mbIsDirty;

        /// <summary>
        /// Loads the GuiHelpEvents instance from filePath
        /// </summary>
        /// <param name="filePath">Where the instance is saved</param>
        /// <returns>The instance</returns>
        public static GuiHelpEvents InitFromFile(string filePath)
        {
            // The factory fills the fields that the private constructor leaves unset. Load returns
            // empty collections for a missing or unreadable file, so both fields are non-null
            // afterwards.
            GuiHelpEvents result = new GuiHelpEvents();

            result.mGuiEvents = GuiHelpEventsStorage.Load(
                filePath, out result.mWorkspaceConditions);

            return result;
        }

        /// <summary>
        /// Saves the GuiHelpEvents instance to filePath
        /// </summary>
        /// <param name="filePath">Where to save the instance</param>
        /// <param name="events">The instance to save</param>
        /// <param name="now">Current timestamp - to clean old data</param>
        public static void SaveToFile(string filePath, GuiHelpEvents events, DateTime now)
        {
            // Locks the given instance so that no Add call runs between the cleaning step and the
            // write.
            lock (events.mLock)
            {
                if (!events.mbIsDirty)
                    return;

                // Cleaning also changes the in-memory data, so stale conditions disappear from
                // later reads as well as from the file.
                CleanWorkspaceConditions(events.mWorkspaceConditions, now);
                GuiHelpEventsStorage.Save(filePath, events.mGuiEvents, events.mWorkspaceConditions);

                // Save logs its own errors and does not throw, so the flag is cleared after any
                // write attempt, whether it succeeded or not.
                events.mbIsDirty = false;
            }
        }

        /// <summary>
        /// Returns an empty instance (without any data in it).
        /// </summary>
        public static GuiHelpEvents BuildEmpty()
        {
            return new GuiHelpEvents() {
                mGuiEvents = new List<Event>(),
                mWorkspaceConditions = new Dictionary<string,List<Event>>()
            };
        }

        GuiHelpEvents() { }

        /// <summary>
        /// Adds a gui event with current data
        /// </summary>
        /// <param name="guiEventName">Name of the event (i.e. UnityPlugin/Checkin/OpenPendingChangesWindow)</param>
        /// <param name="now">Current timestamp</param>
        public void AddGuiEvent(string guiEventName, DateTime now)
        {
            lock (mLock)
            {
                // Creates the event on first use; its count field is then null and the count
                // starts at 1.
                Event evt = GetEventForAdd(guiEventName, mGuiEvents);

                EventField eventField = GetEventFieldForAdd(COUNT, evt.Fields);
                // Example: a stored "4" becomes "5". A value that fails to parse counts as 0 and
                // becomes "1".
                eventField.Value = eventField.Value == null ?
                    "1" : (ParseInt(eventField.Value) + 1).ToString();

                eventField = GetEventFieldForAdd(LAST, evt.Fields);
                // Overwritten on every call, so this field holds the time of the most recent
                // occurrence.
                eventField.Value = FormatDateTime(now);

                mbIsDirty = true;
            }
        }

        /// <summary>
        /// Adds a workspace condition with current data
        /// </summary>
        /// <param name="workspacePath">The workspace related with the condition (absolute)</param>
        /// <param name="guiEventName">The condition name (i.e. UnityPlugin/Checkin/RefreshWhenNoFilter)</param>
        /// <param name="now">Current timestamp</param>
        /// <param name="found">Whether the condition was fulfilled or not</param>
        public void AddWorkspaceCondition(
            string workspacePath, string guiEventName, DateTime now, bool found)
        {
            lock (mLock)
            {
                List<Event> events;

                // A workspace path seen for the first time gets its own list.
                if (!mWorkspaceConditions.TryGetValue(workspacePath, out events))
                {
                    events = new List<Event>();
                    mWorkspaceConditions.Add(workspacePath, events);
                }

                Event evt = GetEventForAdd(guiEventName, events);
                EventField eventField = GetEventFieldForAdd(FOUND, evt.Fields);
                // bool.ToString gives "True" or "False"; lowering it stores "true" or "false",
                // which Boolean.TryParse reads back in GetWorkspaceCondition.
                eventField.Value = found.ToString().ToLower();

                eventField = GetEventFieldForAdd(LAST, evt.Fields);
                // This timestamp also decides expiry in CleanWorkspaceConditions.
                eventField.Value = FormatDateTime(now);

                mbIsDirty = true;
            }
        }

        /// <summary>
        /// Gets the number of times the gui event has occurred.
        /// </summary>
        /// <returns>
        /// The number of times the gui event has occured.
        /// 0 if it has not been used/saved.
        /// </returns>
        public int GetEventCount(string guiEventName)
        {
            lock (mLock)
            {
                EventField eventField = GetEventFieldForRead(guiEventName, COUNT, mGuiEvents);

                // Covers an unknown event, a missing count field and an empty value. A non-numeric
                // value still reaches ParseInt, which yields 0.
                if (eventField == null || String.IsNullOrEmpty(eventField.Value))
                    return 0;
                
                return ParseInt(eventField.Value);
            }
        }

        /// <summary>
        /// Gets the last timestamp for the gui event.
        /// </summary>
        /// <returns>
        /// The last timestamp (if any) or DateTime.MinValue 
        /// if the event doesn't exist or there is no timestamp data.
        /// </returns>
        public DateTime GetEventLastTimestamp(string guiEventName)
        {
            lock (mLock)
            {
                EventField eventField = GetEventFieldForRead(guiEventName, LAST, mGuiEvents);

                if (eventField == null || String.IsNullOrEmpty(eventField.Value))
                    return DateTime.MinValue;
                
                // An unreadable timestamp also yields DateTime.MinValue, the same value as having
                // no data.
                return ParseDateTime(eventField.Value);
            }
        }

        /// <summary>
        /// Gets occurrence of the workspace condition.
        /// </summary>
        /// <returns>
        /// True only if the condition was true the last time it was evaluated.
        /// </returns>
        public bool GetWorkspaceCondition(string workspacePath, string guiEventName)
        {
            lock (mLock)
            {
                List<Event> events;

                // An unknown workspace counts as not fulfilled.
                if(!mWorkspaceConditions.TryGetValue(workspacePath, out events))
                    return false;

                EventField eventField = GetEventFieldForRead(guiEventName, FOUND, events);

                if (eventField == null || String.IsNullOrEmpty(eventField.Value))
                    return false;

                // Only the latest stored result is available; earlier evaluations are overwritten.
                return ParseBool(eventField.Value);
            }
        }
                    
        /// <summary>
        /// Gets the last timestamp of the workspace condition.
        /// </summary>
        /// <returns>
        /// The last timestamp (if any) or DateTime.MinValue 
        /// if the event doesn't exist or there is no timestamp data.
        /// </returns>
        public DateTime GetWorkspaceConditionLastTimestamp(string workspacePath, string guiEventName)
        {
            lock (mLock)
            {
                List<Event> events;

                if (!mWorkspaceConditions.TryGetValue(workspacePath, out events))
                    return DateTime.MinValue;

                // Same lookup as GetWorkspaceCondition, but on the last field; every missing step
                // maps to DateTime.MinValue.
                EventField eventField = GetEventFieldForRead(guiEventName, LAST, events);

                if (eventField == null || String.IsNullOrEmpty(eventField.Value))
                    return DateTime.MinValue;

                return ParseDateTime(eventField.Value);
            }
        }

        /// <summary>
        /// Drops each workspace condition whose last timestamp is more than seven days before now,
        /// then removes workspaces left with no conditions. Example: with now at day 10, an entry
        /// written at day 2 (8 days old) is removed and one written at day 4 (6 days old) stays.
        /// Conditions without a last field are kept. A last value that does not parse becomes
        /// DateTime.MinValue, so its age exceeds the limit and it is removed.
        /// </summary>
        static void CleanWorkspaceConditions(
            Dictionary<string, List<Event>> workspaceEvents, DateTime now)
        {
            List<string> emptyWkPaths = new List<string>();

            foreach (KeyValuePair<string, List<Event>> pair in workspaceEvents)
            {
                // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
                for (int i = pair.Value.Count-1; i >= 0; i--)
                {
                    Event evt = pair.Value[i];
                    EventField eventField = FindEventField(LAST, evt.Fields);

                    if (eventField == null)
                        continue;

                    DateTime lastSaved = ParseDateTime(eventField.Value);

                    if ((now - lastSaved) > mWorkspaceConditionsTimeLimit)
                        pair.Value.RemoveAt(i);
                }

                // Empty workspaces are only collected here, because removing keys from the
                // dictionary while enumerating it would throw.
                if (pair.Value.Count == 0)
                    emptyWkPaths.Add(pair.Key);
            }

            if (emptyWkPaths.Count == 0)
                return;

            foreach (string emptyWk in emptyWkPaths)
                workspaceEvents.Remove(emptyWk);
        }

        /// <summary>
        /// Returns the existing event with this name, or appends a new one with no fields. The list
        /// is mutated, so callers hold mLock.
        /// </summary>
        static Event GetEventForAdd(string guiEventName, List<Event> events)
        {
            Event result = GetEvent(guiEventName, events);

            if (result != null)
                return result;

            result = new Event();
            result.Name = guiEventName;
            events.Add(result);

            return result;
        }

        /// <summary>
        /// Same find-or-append rule for fields. A new field starts with a null Value, which
        /// AddGuiEvent uses to detect first use.
        /// </summary>
        static EventField GetEventFieldForAdd(string name, List<EventField> fields)
        {
            EventField result = FindEventField(name, fields);

            if (result != null)
                return result;

            result = new EventField();
            result.Name = name;
            fields.Add(result);
            return result;
        }
        
        /// <summary>
        /// Returns null when either the event or the field is missing.
        /// </summary>
        static EventField GetEventFieldForRead(
            string guiEventName, string name, List<Event> events)
        {
            Event evt = GetEvent(guiEventName, events);

            if (evt == null)
                return null;

            return FindEventField(name, evt.Fields);
        }

        /// <summary>
        /// Linear, case-sensitive search that returns the first match.
        /// </summary>
        static Event GetEvent(string guiEventName, List<Event> events)
        {
            foreach (Event evt in events)
            {
                if (evt.Name == guiEventName)
                    return evt;
            }

            return null;
        }

        static EventField FindEventField(string name, List<EventField> fields)
        {
            foreach (EventField eventField in fields)
            {
                if (eventField.Name == name)
                    return eventField;
            }

            return null;
        }

        /// <summary>
        /// Fixed pattern with millisecond precision and no time-zone marker. The time part contains
        /// colons, which ParseEvent keeps intact because it splits a field only at its first colon.
        /// </summary>
        static string FormatDateTime(DateTime timestamp)
        {
            return timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        /// <summary>
        /// Parsed under the current culture; any failure maps to DateTime.MinValue instead of
        /// throwing.
        /// </summary>
        static DateTime ParseDateTime(string str)
        {
            DateTime result;
            return DateTime.TryParse(str, out result) ? result : DateTime.MinValue;
        }

        /// <summary>
        /// Non-numeric or overflowing text maps to 0.
        /// </summary>
        static int ParseInt(string str)
        {
            int result;
            return Int32.TryParse(str, out result) ? result : 0;
        }

        static bool ParseBool(string str)
        {
            bool result;
            return Boolean.TryParse(str, out result) ? result : false;
        }

        /// <summary>
        /// Age after which CleanWorkspaceConditions discards a workspace condition.
        /// </summary>
        static readonly TimeSpan mWorkspaceConditionsTimeLimit = new TimeSpan(7, 0, 0, 0); // 7 days
    }

    /// <summary>
    /// Converts between the in-memory events and the text file. The layout is a [gui] line followed
    /// by one name=field:value,field:value line per event and a blank line. Then, for each
    /// workspace, a [workspace path] line is followed by its events and a blank line.
    /// </summary>
    static class GuiHelpEventsStorage
    {
        internal static List<GuiHelpEvents.Event> Load(
            string file, out Dictionary<string, List<GuiHelpEvents.Event>> workspaceEvents)
        {
            // A missing file is handled as a first run: it returns empty data with no retry and no
            // log entry.
            if (!File.Exists(file))
            {
                workspaceEvents = BuildEventsDictionary();
                return new List<GuiHelpEvents.Event>();
            }

            const int UNKNOWN_ERROR_RETRIES = 3;
            // Parsing is attempted up to three times, with a 100 ms pause after each failure.
            // After the third failure, empty data is returned.
            for (int it = 0; it < UNKNOWN_ERROR_RETRIES; it++)
            {
                try
                {
                    Dictionary<string, List<GuiHelpEvents.Event>> events = ParseFile(file);

                    List<GuiHelpEvents.Event> result;

                    // A file without a [gui] section still yields an empty event list.
                    if (!events.TryGetValue(GuiSectionName, out result))
                        result = new List<GuiHelpEvents.Event>();

                    // At this point the GuiSection is removed
                    // the rest of the sections contain workspace names
                    events.Remove(GuiSectionName);
                    // The dictionary built by ParseFile, with its PathHelper comparer, becomes the
                    // workspace map.
                    workspaceEvents = events;

                    return result;
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("The file '{0}' could not be loaded. Error: {1}",
                        file, ex.Message);
                    mLog.DebugFormat("StackTrace: {0}", ex.StackTrace);
                }

                Thread.Sleep(100);
            }

            workspaceEvents = BuildEventsDictionary();
            return new List<GuiHelpEvents.Event>();
        }

        internal static void Save(
            string file,
            List<GuiHelpEvents.Event> guiEvents,
            Dictionary<string, List<GuiHelpEvents.Event>> workspaceEvents)
        {
            try
            {
                // The whole file is built in memory and written with one WriteAllText call, which
                // replaces any earlier content.
                StringBuilder builder = new StringBuilder();

                builder.AppendLine(GuiSectionKey);

                foreach (GuiHelpEvents.Event guiEvent in guiEvents)
                    SerializeEvent(guiEvent, builder);

                builder.AppendLine();

                foreach (KeyValuePair<string, List<GuiHelpEvents.Event>> pair in workspaceEvents)
                {
                    // Example: the key /work/proj becomes the line "[workspace /work/proj]", which
                    // GetSectionName maps back to /work/proj.
                    builder.AppendLine(string.Format("{0}{1} {2}{3}",
                        OpenSection, WorkspaceSectionName, pair.Key, CloseSection));

                    foreach (GuiHelpEvents.Event guiEvent in pair.Value)
                        SerializeEvent(guiEvent, builder);

                    builder.AppendLine();
                }

                File.WriteAllText(file, builder.ToString());
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the caller is not told that the save failed.
                mLog.ErrorFormat("The file '{0}' could not be saved. Error: {1}", file, e.Message);
                mLog.DebugFormat("StackTrace: {0}", e.StackTrace);
            }
        }

        /// <summary>
        /// Builds a map from section name to events: the gui section is keyed "gui" and each
        /// workspace section by its trimmed path. Blank lines are skipped, and lines before the
        /// first recognised section header are ignored. A repeated section header appends to the
        /// list already created. Event lines that do not parse are logged and skipped.
        /// </summary>
        static Dictionary<string, List<GuiHelpEvents.Event>> ParseFile(string file)
        {
            Dictionary<string, List<GuiHelpEvents.Event>> result = BuildEventsDictionary();

            // Every time a section is detected, a new list of GuiHelpEvents.Event
            // is created. This list will be kept up to date while the parsing is updated
            List<GuiHelpEvents.Event> currentSectionEvents = null;

            using (StreamReader reader = new StreamReader(file))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (String.IsNullOrEmpty(line))
                        continue;

                    string sectionName = GetSectionName(line);

                    // Bracketed lines that are neither [gui] nor a workspace header get null here
                    // and fall through to event parsing.
                    if (sectionName != null)
                    {
                        if (!result.TryGetValue(sectionName, out currentSectionEvents))
                        {
                            currentSectionEvents = new List<GuiHelpEvents.Event>();
                            result.Add(sectionName, currentSectionEvents);
                        }
                        continue;
                    }

                    if (currentSectionEvents == null)
                        continue;

                    GuiHelpEvents.Event guiEvent = ParseEvent(line);

                    if (guiEvent == null)
                    {
                        mLog.WarnFormat("The line '{0}' could not be parsed ({1})", line, file);
                        continue;
                    }

                    currentSectionEvents.Add(guiEvent);
                }
            }

            return result;
        }

        static void SerializeEvent(GuiHelpEvents.Event guiEvent, StringBuilder builder)
        {
            // returns:
            // AGUIEventKey=Key1:Value1,Key2:Value2,Key3:Value3
            builder.Append(guiEvent.Name);
            // Example: an event Checkin with count 3 and last T is written as
            // "Checkin=count:3,last:T". Each field is appended with a trailing comma, and the
            // final character is removed below.
            builder.Append(EventKeySeparator);

            foreach (GuiHelpEvents.EventField eventField in guiEvent.Fields)
                builder.AppendFormat("{0}{1}{2}{3}",
                    eventField.Name, EventFieldValueSeparator, eventField.Value, EventFieldsSeparator);

            // Remove last comma (must be right after the last value)
            builder.Remove(builder.Length - 1, 1);
            builder.AppendLine();
        }

        static GuiHelpEvents.Event ParseEvent(string line)
        {
            GuiHelpEvents.Event result = new GuiHelpEvents.Event();

            // RemoveEmptyEntries plus the exact-count check rejects lines with no '=', with more
            // than one '=', or with an empty name or field part.
            string[] lineParts = line.Split(
                new string[] { EventKeySeparator }, StringSplitOptions.RemoveEmptyEntries);

            // expecting eventName=field:value,field:value
            if (lineParts.Length != 2)
                return null;

            result.Name = lineParts[0];

            // Values cannot contain commas, since commas separate fields.
            string[] eventFields = lineParts[1].Split(
                new string[] { EventFieldsSeparator }, StringSplitOptions.RemoveEmptyEntries);

            // expecting at least a field:value
            if (eventFields.Length == 0)
                return null;

            foreach (string field in eventFields)
            {
                // Only the first colon splits a field, so a value such as a timestamp keeps its
                // own colons. Pieces without any colon are skipped rather than rejecting the whole
                // line.
                int idx = field.IndexOf(EventFieldValueSeparator);
                if (idx == -1 || idx == field.Length)
                    continue;

                GuiHelpEvents.EventField eventField = new GuiHelpEvents.EventField();
                eventField.Name = field.Substring(0, idx);
                eventField.Value = field.Substring(idx + 1);

                result.Fields.Add(eventField);
            }

            return result;
        }

        /// <summary>
        /// Returns "gui" for [gui], the trimmed path for [workspace path], and null for anything
        /// else. Example: "[workspace /work/proj]" minus the 10-character prefix "[workspace" and
        /// the closing bracket leaves " /work/proj", which is trimmed to "/work/proj".
        /// </summary>
        static string GetSectionName(string line)
        {
            if (!line.StartsWith(OpenSection) || !line.EndsWith(CloseSection))
                return null;

            if (line == GuiSectionKey)
                return GuiSectionName;

            const string WORKSPACE_SECTION_PREFIX = "[" + WorkspaceSectionName;

            if (!line.StartsWith(WORKSPACE_SECTION_PREFIX))
                return null;

            string wkName = line.Substring(WORKSPACE_SECTION_PREFIX.Length, line.Length - WORKSPACE_SECTION_PREFIX.Length - 1);
            return wkName.Trim();
        }

        /// <summary>
        /// Workspace paths are keyed with the comparer from PathHelper.GetPathSorter().
        /// </summary>
        static Dictionary<string, List<GuiHelpEvents.Event>> BuildEventsDictionary()
        {
            return new Dictionary<string, List<GuiHelpEvents.Event>>(
                    PathHelper.GetPathSorter());
        }

        const string OpenSection = "[";
        const string CloseSection = "]";
        const string GuiSectionName = "gui";
        const string WorkspaceSectionName = "workspace";
        const string GuiSectionKey = OpenSection + GuiSectionName + CloseSection;
        const string EventKeySeparator = "=";
        const string EventFieldsSeparator = ",";
        const string EventFieldValueSeparator = ":";

        static readonly ILog mLog = LogManager.GetLogger("GuiHelp");
    }
}
