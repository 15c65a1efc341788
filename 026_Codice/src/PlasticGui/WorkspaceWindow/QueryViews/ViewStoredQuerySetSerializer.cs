/*
 * Reads and writes the stored query file as line-based text. In the per-workspace format, each
 * workspace is a GUID line followed by one block per view: a "Type=defaultQuery" line, the history
 * queries one per line, then a "#" line; a "#WORKSPACE#" line closes each workspace. An older
 * format has no GUID or workspace lines and holds just one series of view blocks.
 * IsPreferencesByWorkspace detects the format by trying to parse the first line as a GUID, and
 * SetPreferencesByWorkspace rewrites an older file in the new format, copying its view table to
 * each workspace given. View keys are parsed as ViewType names or mapped from older class names,
 * and unknown keys are dropped on load.
 */
using System;
using System.Collections;
using System.IO;

using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class ViewStoredQuerySetSerializer
    {
        const string CONFIG_FILE_NAME = "queries.conf";
        const string SEPARATOR = "#";
        const string WORKSPACE_SEPARATOR = "#WORKSPACE#";

        public ViewStoredQuerySetSerializer()
            : this(GetDefaultFileName())
        {
        }

        public ViewStoredQuerySetSerializer(string fileName)
        {
            mConfigFile = fileName;
        }

        /// <summary>
        /// A missing file yields an empty table. For example, the lines "&lt;guid&gt;",
        /// "BranchesView=find branch", "q1", "#", "#WORKSPACE#" load as one workspace whose
        /// branches view has default "find branch" and history [q1].
        /// </summary>
        public Hashtable Load()
        {
            Hashtable result = new Hashtable();

            if (!File.Exists(mConfigFile))
                return result;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(mConfigFile);
                string currentWorkspace = sr.ReadLine();

                while (currentWorkspace != null)
                {
                    string workId = currentWorkspace;

                    Hashtable workspaceTable = new Hashtable();

                    currentWorkspace = sr.ReadLine();
                    while (currentWorkspace != null
                        && currentWorkspace != WORKSPACE_SEPARATOR)
                    {

                        // The split uses the first "=", so a default query may itself contain "=".
                        int index = currentWorkspace.IndexOf("=");

                        string classKey = currentWorkspace.Substring(0, index);
                        string defaultQuery = currentWorkspace.Substring(index + 1);

                        QuerySet querySet = new QuerySet();
                        querySet.DefaultQuery = defaultQuery;

                        currentWorkspace = sr.ReadLine();
                        while (currentWorkspace != SEPARATOR)
                        {
                            querySet.AddQuery(currentWorkspace);
                            currentWorkspace = sr.ReadLine();
                        }

                        // A block whose key maps to no view type is read through to its "#" and
                        // then discarded.
                        ViewType type = GetViewType(classKey);
                        if (type != ViewType.None)
                            workspaceTable.Add(type, querySet);

                        currentWorkspace = sr.ReadLine();
                    }

                    // Hashtable.Add throws if the same workspace GUID appears twice in the file.
                    result.Add(new Guid(workId), workspaceTable);

                    // This read moves past the "#WORKSPACE#" line to the next workspace's GUID, or
                    // to null at the end of the file.
                    currentWorkspace = sr.ReadLine();
                }

            }
            finally
            {
                if (sr != null) { sr.Close(); }
            }
            return result;
        }

        public void Save(Hashtable table)
        {
            StreamWriter fsw = null;
            try
            {
                // The file is overwritten, not appended to. Hashtable key order is unspecified, so
                // workspaces and views may be written in a different order on each save.
                fsw = new StreamWriter(mConfigFile, false);

                foreach (Guid workspaceId in table.Keys)
                {
                    // Guid's default string form is what the Guid constructor in Load and
                    // IsPreferencesByWorkspace parses back.
                    fsw.WriteLine(string.Format("{0}", workspaceId));

                    Hashtable workspaceTable = table[workspaceId] as Hashtable;

                    foreach (ViewType viewType in workspaceTable.Keys)
                    {
                        QuerySet querySet = workspaceTable[viewType] as QuerySet;
                        fsw.WriteLine(string.Format("{0}={1}",
                            viewType.ToString(), querySet.DefaultQuery));

                        foreach (string query in querySet.QueryList)
                        {
                            fsw.WriteLine(string.Format("{0}", query));
                        }

                        // The literal "#" written here is the same text as SEPARATOR, which Load
                        // uses to end each view block.
                        fsw.WriteLine("#");
                    }
                    fsw.WriteLine(WORKSPACE_SEPARATOR);
                }
            }
            finally
            {
                if (fsw != null) { fsw.Close(); }
            }
        }

        internal bool IsPreferencesByWorkspace()
        {
            // A missing file counts as the per-workspace format because there is nothing to
            // convert.
            if (!File.Exists(mConfigFile))
                return true;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(mConfigFile);
                string firstLine = sr.ReadLine();
                try
                {
                    // An empty file gives a null first line, and the Guid constructor throws on
                    // it, so an empty file is treated as the older format.
                    new Guid(firstLine);
                }
                catch
                {
                    // Returning from inside the try still runs the finally block, so the reader is
                    // closed.
                    return false;
                }
            }
            finally
            {
                if (sr != null) { sr.Close(); }
            }
            return true;
        }

        internal void SetPreferencesByWorkspace(IList workspaces)
        {
            if (!File.Exists(mConfigFile))
                return;

            Hashtable verticalTable = new Hashtable();

            Hashtable preferencesForAllWorkspaces = LoadPreferencesAllWorkspaces();

            foreach (WorkspaceInfo wkInfo in workspaces)
            {
                // Every workspace is mapped to the same in-memory table; the copies become
                // independent only once Save writes them out as text.
                verticalTable.Add(wkInfo.Id, preferencesForAllWorkspaces);
            }

            Save(verticalTable);
        }

        /// <summary>
        /// Parses the older format, in which view blocks follow one another with no GUID or
        /// "#WORKSPACE#" lines.
        /// </summary>
        Hashtable LoadPreferencesAllWorkspaces()
        {
            Hashtable result = new Hashtable();

            if (!File.Exists(mConfigFile))
                return result;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(mConfigFile);
                string currentWorkspace = sr.ReadLine();

                while (currentWorkspace != null)
                {
                    int index = currentWorkspace.IndexOf("=");

                    string classKey = currentWorkspace.Substring(0, index);
                    string defaultQuery = currentWorkspace.Substring(index + 1);

                    QuerySet querySet = new QuerySet();
                    querySet.DefaultQuery = defaultQuery;

                    currentWorkspace = sr.ReadLine();
                    while (currentWorkspace != SEPARATOR)
                    {
                        querySet.AddQuery(currentWorkspace);
                        currentWorkspace = sr.ReadLine();
                    }

                    // Class keys that match no view type are skipped, so those
                    // preferences are not carried over.
                    ViewType type = GetViewType(classKey);
                    // Indexer assignment lets a later block with the same view type overwrite an
                    // earlier one; for example, the two older changeset class names both map to
                    // ChangesetsView and the later block wins.
                    if (type != ViewType.None)
                        result[type] = querySet;

                    currentWorkspace = sr.ReadLine();
                }
            }
            finally
            {
                if (sr != null) { sr.Close(); }
            }
            return result;
        }

        static string GetDefaultFileName()
        {
            // The file lives in the user configuration folder under the fixed file name.
            return Path.Combine(UserConfigFolder.GetFolder(), CONFIG_FILE_NAME);
        }

        static ViewType GetViewType(string typeName)
        {
            try
            {
                // Enum.Parse is case-sensitive and throws ArgumentException for names it does not
                // know, which sends those names to the mapping of older class names.
                return (ViewType)Enum.Parse(typeof(ViewType), typeName);
            }
            catch (ArgumentException)
            {
            }

            return WindowsTypeToViewType(typeName);
        }

        /// <summary>
        /// Maps older class-name keys to view types. Both changeset class names map to
        /// ChangesetsView, and any name not listed here returns None, so its block is dropped.
        /// </summary>
        static ViewType WindowsTypeToViewType(string typeName)
        {
            // Only preferences for the supported classes are preserved
            switch (typeName)
            {
                case "Codice.CM.Client.Gui.AttributeViewInfo":
                    return ViewType.AttributesView;
                case "Codice.CM.Client.Gui.BranchViewInfo":
                    return ViewType.BranchesView;
                case "Codice.CM.Client.Gui.ChangesetViewInfo":
                    return ViewType.ChangesetsView;
                case "Codice.CM.Client.Gui.ChangesetsInBranchViewInfo":
                    return ViewType.ChangesetsView;
                case "Codice.CM.Client.Gui.MarkerViewInfo":
                    return ViewType.LabelsView;
                case "Codice.CM.Client.Gui.ReviewViewInfo":
                    return ViewType.ReviewsView;
                case "Codice.CM.Client.Gui.ShelveViewInfo":
                    return ViewType.ShelvesView;
            }

            return ViewType.None;
        }

        string mConfigFile;
    }
}
