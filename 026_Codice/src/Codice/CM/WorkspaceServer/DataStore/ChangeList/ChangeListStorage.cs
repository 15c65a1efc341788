/*
 * Persists workspace changelists as one text file each, inside a "changelists" folder under the
 * workspace config path, and leaves file naming, listing and deletion to
 * ChangeListDirectoryStorage. SaveChangeList writes five "meta:value" header lines (name,
 * description, ispersistent, type, isnew) and then one line per mount point rack.
 * LoadChangeListFromFile reads them back in the same order, so the two methods must change
 * together. Create refuses to overwrite an existing file, while Update overwrites without
 * checking; both find the path from the changelist name. Loading every changelist parses each
 * listed file and sorts the result with ChangeListOrdinalComparer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.DataStore.ChangeList
{
    public class ChangeListStorage
    {
        /// <summary>
        /// Roots the storage at the workspace's Plastic config path, so changelists are kept in its
        /// "changelists" subfolder.
        /// </summary>
        public static ChangeListStorage CreateFromWorkspace(WorkspaceInfo wkInfo)
        {
            return new ChangeListStorage(WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo));
        }

        public ChangeListStorage(string plasticStoragePath)
        {
            string storageDir = Path.Combine(plasticStoragePath, CHANGELIST_STORAGE_DIR);

            mDirectoryStorage = new ChangeListDirectoryStorage(storageDir);
        }

        /// <summary>
        /// Parses every file the directory storage lists, and nothing here catches errors, so one
        /// malformed file makes the whole load throw. An empty folder gives an empty list.
        /// </summary>
        public List<ChangeListStoreInfo> LoadChangelists()
        {
            List<ChangeListStoreInfo> changeLists = new List<ChangeListStoreInfo>();

            foreach (string changeListFile in mDirectoryStorage.GetChangeLists())
            {
                changeLists.Add(LoadChangeListFromFile(changeListFile));
            }

            changeLists.Sort(new ChangeListOrdinalComparer());

            return changeLists;
        }

        public ChangeListStoreInfo LoadChangeListFromName(string changeListName)
        {
            return LoadChangeListFromName(changeListName, true);
        }

        /// <summary>
        /// Finds the file path from the name. A missing file returns null when
        /// bThrowExceptionIfNotFound is false and otherwise throws CmClientException keyed
        /// CHANGELIST_NOT_FOUND; the one-argument overload passes true.
        /// </summary>
        public ChangeListStoreInfo LoadChangeListFromName(
            string changeListName,
            bool bThrowExceptionIfNotFound)
        {
            string changeListFilePath = mDirectoryStorage.GetChangeListFullFilePath(changeListName);

            if (!File.Exists(changeListFilePath))
            {
                if (!bThrowExceptionIfNotFound)
                    return null;

                throw new CmClientException(
                    "CHANGELIST_NOT_FOUND",
                    changeListName);
            }

            return LoadChangeListFromFile(changeListFilePath);
        }


        /// <summary>
        /// SaveChangeList opens the file with FileMode.Create, so this overwrites any existing file
        /// for the name or creates it if absent.
        /// </summary>
        public void UpdateChangeList(ChangeListStoreInfo changeList)
        {
            string changeListFilePath = GetChangeListFile(changeList);

            SaveChangeList(changeList, changeListFilePath);
        }

        /// <summary>
        /// Throws CHANGELIST_ALREADY_EXIST rather than overwrite; the existence check and the write
        /// are separate steps.
        /// </summary>
        public void CreateChangeList(ChangeListStoreInfo changeList)
        {
            string changeListFilePath = GetChangeListFile(changeList);

            if (File.Exists(changeListFilePath))
                throw new CmClientException(
                    "CHANGELIST_ALREADY_EXIST",
                    changeList.ChangeListInfo.Name);

            SaveChangeList(changeList, changeListFilePath);
        }

        /// <summary>
        /// Deletes by the listed file paths without parsing them, so files are removed even when
        /// their content could not be loaded.
        /// </summary>
        public void DeleteAllChangeLists()
        {
            foreach (string file in mDirectoryStorage.GetChangeLists())
            {
                mDirectoryStorage.DeleteChangeListFile(file);
            }
        }

        public void DeleteChangeList(ChangeListStoreInfo changeList)
        {
            DeleteChangeList(changeList.ChangeListInfo.Name);
        }

        public void DeleteChangeList(string changeListName)
        {
            mDirectoryStorage.DeleteChangeList(changeListName);
        }

        /// <summary>
        /// Reads the layout that SaveChangeList writes. The description can span several lines, so
        /// every line up to the one starting with "ispersistent:" is gathered before the prefix is
        /// stripped. The remaining header lines are read by position, and every line after the
        /// isnew line is a mount point rack.
        /// </summary>
        ChangeListStoreInfo LoadChangeListFromFile(string changeListFullPath)
        {
            ChangeListStoreInfo changeList = new ChangeListStoreInfo();

            changeList.ChangeListInfo = new ChangeListInfo();

            // FileShare.ReadWrite lets the file be read while another handle has it open for
            // writing.
            using (System.IO.StreamReader file = new System.IO.StreamReader(
                new FileStream(changeListFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                changeList.ChangeListInfo.Name = ParseField(CHANGELIST_NAME_META,
                    file.ReadLine());

                string line = file.ReadLine();
                string sDescription = string.Empty;
                // Example: the lines "description:first", "second" and "ispersistent:True" build
                // sDescription as "description:first", newline, "second", newline. The trailing
                // newline is cut and the prefix stripped, leaving "first", newline, "second".
                while (line != null && !line.StartsWith(CHANGELIST_ISPERSISTENT_META))
                {
                    sDescription += line + Environment.NewLine;
                    line = file.ReadLine();
                }

                changeList.ChangeListInfo.Description = ParseField(
                    CHANGELIST_DESCRIPTION_META,
                    sDescription.Substring(0,
                        sDescription.Length - Environment.NewLine.Length));

                // line still holds the ispersistent line that ended the loop, so that line is not
                // read a second time.
                changeList.ChangeListInfo.IsPersistent =
                    System.Convert.ToBoolean(ParseField(CHANGELIST_ISPERSISTENT_META, line));

                // GetChangeListType maps an unrecognised or missing type string to UserDefined.
                changeList.ChangeListInfo.Type = GetChangeListType(
                    ParseField(CHANGELIST_TYPE_META, file.ReadLine()));

                changeList.IsNew = System.Convert.ToBoolean(
                    ParseField(CHANGELIST_ISNEW_META, file.ReadLine()));

                changeList.PerMountPointChanges = new List<MountPointRack>();

                string mountPointChangesLine = null;
                while ((mountPointChangesLine = file.ReadLine()) != null)
                {
                    LoadMountPointChanges(mountPointChangesLine,
                        changeList.PerMountPointChanges);
                }
            }

            return changeList;
        }

        /// <summary>
        /// FileShare.Read lets readers open the file while it is being written. The header lines
        /// must be written in the order LoadChangeListFromFile expects.
        /// </summary>
        void SaveChangeList(ChangeListStoreInfo changeList, string fullFilePath)
        {
            using (StreamWriter file = new StreamWriter(
                new FileStream(fullFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read)))
            {
                file.WriteLine(string.Format("{0}{1}",
                    CHANGELIST_NAME_META,
                    changeList.ChangeListInfo.Name));

                file.WriteLine(string.Format("{0}{1}",
                    CHANGELIST_DESCRIPTION_META,
                    changeList.ChangeListInfo.Description));

                file.WriteLine(string.Format("{0}{1}",
                    CHANGELIST_ISPERSISTENT_META,
                    changeList.ChangeListInfo.IsPersistent));

                file.WriteLine(string.Format("{0}{1}",
                    CHANGELIST_TYPE_META,
                    GetTypeString(changeList.ChangeListInfo.Type)));

                // Stored as true only when the changelist is new and has no mount point changes;
                // see IsNew.
                file.WriteLine(string.Format("{0}{1}",
                    CHANGELIST_ISNEW_META,
                    IsNew(changeList)));

                // Returning inside the using block still disposes the writer, so the header lines
                // are flushed. A null rack list is saved as no rack lines.
                if (changeList.PerMountPointChanges == null)
                    return;

                foreach(MountPointRack mountPointChanges in changeList.PerMountPointChanges)
                {
                    string mountPointChangesIds = GetMountPointRackIdsLine(mountPointChanges);

                    // Writes lines such as "mountpoint:<id>#idlist:3,7", where the id is in
                    // MountPointIdParser's string form and the id list may be empty.
                    file.WriteLine(string.Format(MOUNT_POINT_RACK_FORMAT,
                        CHANGELIST_MOUNTPOINT_META,
                        MountPointIdParser.GetString(mountPointChanges.MountId),
                        MOUNT_POINT_LINE_FIELDS_SEPARATOR,
                        CHANGELIST_MOUNTPOINT_IDS_META,
                        mountPointChangesIds));
                }
            }
        }

        /// <summary>
        /// Turns one rack line into a MountPointRack with its ids parsed as longs and appends it to
        /// the list; an id that is not numeric makes long.Parse throw.
        /// </summary>
        void LoadMountPointChanges(
            string mountPointChangesLine,
            List<MountPointRack> perMountPointChanges)
        {
            string[] mountPointChangesFields = mountPointChangesLine.Split(
                MOUNT_POINT_LINE_FIELDS_SEPARATOR);

            MountPointId rackMountId;
            string[] mountIdsStrValues;
            ParseMountPountFields(
                mountPointChangesFields,
                out rackMountId,
                out mountIdsStrValues);

            List<long> ids = new List<long>();
            foreach(string mountIdStrValue in mountIdsStrValues)
            {
                ids.Add(long.Parse(mountIdStrValue));
            }

            MountPointRack rack = new MountPointRack(rackMountId);
            rack.Ids = ids;

            perMountPointChanges.Add(rack);
        }

        void ParseMountPountFields(
            string[] mountLineFields,
            out MountPointId rackMountId,
            out string[] idStrValues)
        {
            // A rack line must split on '#' into exactly two parts, the mount point part and the
            // id list part; any other count is reported as a corrupted storage file.
            if (mountLineFields.Length != 2)
                throw new CmClientException("CHANGELIST_CORRUPTED_STORAGE_FILE");

            rackMountId = MountPointIdParser.Parse(ParseField(
                CHANGELIST_MOUNTPOINT_META,
                mountLineFields[0]));

            string idsCommaSeparated = ParseField(CHANGELIST_MOUNTPOINT_IDS_META,
                mountLineFields[1]);

            // An empty id list, which is what a rack without ids is saved as, gives an empty array
            // instead of one empty entry.
            if (string.IsNullOrEmpty(idsCommaSeparated))
            {
                idStrValues = new string[0];
                return;
            }

            idStrValues = idsCommaSeparated.Split(
                CHANGELIST_ID_SEPARATOR.ToCharArray(),
                StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Strips the prefix by its length only and does not check that the line starts with it. A
        /// null line, as at end of file, is passed through as null.
        /// </summary>
        static string ParseField(string meta, string line)
        {
            if (line == null)
                return null;

            return line.Substring(meta.Length);
        }

        string GetMountPointRackIdsLine(MountPointRack mpChanges)
        {
            if (mpChanges.Ids == null || mpChanges.Ids.Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            foreach(long id in mpChanges.Ids)
                sb.AppendFormat("{0}{1}",
                    id,
                    CHANGELIST_ID_SEPARATOR);

            // Each id is followed by a comma, so the last character is dropped: ids 3 and 7 build
            // "3,7," and return "3,7".
            return sb.ToString().Remove(sb.Length - 1);
        }

        bool IsNew(ChangeListStoreInfo changeList)
        {
            if (!changeList.IsNew)
                return false;

            return changeList.PerMountPointChanges == null
                || changeList.PerMountPointChanges.Count == 0;
        }

        /// <summary>
        /// Inverse of GetTypeString; any other value, including null or "unknown", falls back to
        /// UserDefined.
        /// </summary>
        ChangeListType GetChangeListType(string type)
        {
            switch (type)
            {
                case DEFAULT:
                    return ChangeListType.Default;
                case USER_DEFINED:
                    return ChangeListType.UserDefined;
                case HIDDEN_CHANGES:
                    return ChangeListType.HiddenChanges;
                case MERGE:
                    return ChangeListType.Merge;
            }

            return ChangeListType.UserDefined;
        }

        /// <summary>
        /// A type outside the four known ones is written as "unknown", which reads back as
        /// UserDefined.
        /// </summary>
        string GetTypeString(ChangeListType changeListType)
        {
            switch (changeListType)
            {
                case ChangeListType.Default:
                    return DEFAULT;
                case ChangeListType.UserDefined:
                    return USER_DEFINED;
                case ChangeListType.HiddenChanges:
                    return HIDDEN_CHANGES;
                case ChangeListType.Merge:
                    return MERGE;
            }

            return UNKNOWN;
        }

        string GetChangeListFile(
            ChangeListStoreInfo changeList)
        {
            return mDirectoryStorage.GetChangeListFullFilePath(
                changeList.ChangeListInfo.Name);
        }

        const string CHANGELIST_STORAGE_DIR = "changelists";

        const string CHANGELIST_ID_SEPARATOR = ",";

        const string CHANGELIST_NAME_META = "name:";
        const string CHANGELIST_DESCRIPTION_META = "description:";
        const string CHANGELIST_ISPERSISTENT_META = "ispersistent:";
        const string CHANGELIST_TYPE_META = "type:";
        const string CHANGELIST_ISNEW_META = "isnew:";

        /// <summary>
        /// Separates the mount point field from the id list field on a rack line;
        /// LoadMountPointChanges splits on it.
        /// </summary>
        const char MOUNT_POINT_LINE_FIELDS_SEPARATOR = '#';
        const string MOUNT_POINT_RACK_FORMAT =
            "{0}{1}{2}{3}{4}";
        const string CHANGELIST_MOUNTPOINT_META = "mountpoint:";
        const string CHANGELIST_MOUNTPOINT_IDS_META = "idlist:";

        const string DEFAULT = "Default";
        const string USER_DEFINED = "UserDefined";
        const string HIDDEN_CHANGES = "HiddenChanges";
        const string MERGE = "Merge";
        const string UNKNOWN = "unknown";

        ChangeListDirectoryStorage mDirectoryStorage;
    }
}
