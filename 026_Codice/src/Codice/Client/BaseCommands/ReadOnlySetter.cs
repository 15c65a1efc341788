/*
 * Decides per file whether the workspace copy should be read-only or writable, and applies that
 * attribute. A client setting can make every file read-only; when it is off, a read-only filter
 * decides. In both cases a writable filter or a checked-out revision can keep the file writable.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ReadOnlySetter : IReadonlySetter
    {
        bool mbSetFilesAsReadonly;
        WkReadOnlyFilesFilter mReadOnlyFilter;
        WkWritableFilesFilter mWritableFilter;

        /// <summary>
        /// Private, so instances come only from CreateForWorkspace, which sets up the filters.
        /// </summary>
        ReadOnlySetter() { }

        internal static ReadOnlySetter CreateForWorkspace(
            WorkspaceInfo wkInfo)
        {
            ReadOnlySetter setter = new ReadOnlySetter();

            setter.mbSetFilesAsReadonly = Codice.Client.Common.ClientConfig.Get().SetFilesAsReadOnly();

            // The read-only filter is built only when the global setting is off. When the setting
            // is on every file needs read-only anyway, so the filter stays null.
            if (!setter.mbSetFilesAsReadonly)
            {
                setter.mReadOnlyFilter = WkReadOnlyFilesFilter.CreateForWorkspace(
                    Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                    wkInfo.ClientPath,
                    true);
            }

            setter.mWritableFilter = WkWritableFilesFilter.CreateForWorkspace(
                Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                wkInfo.ClientPath,
                true);

            return setter;
        }

        /// <summary>
        /// mReadOnlyFilter is non-null whenever the global setting is off, so the dereference below
        /// is reached only when the filter exists.
        /// </summary>
        public bool IsAllWorkspaceWritable()
        {
            if (mbSetFilesAsReadonly)
                return false;

            return !mReadOnlyFilter.AreRulesDefined();
        }

        public void SetReadOnlyAttributes(string filePath)
        {
            SetReadOnlyAttributes(filePath, null);
        }

        /// <summary>
        /// Checked-out files always stay writable. Any other file stays writable unless it needs
        /// read-only and the writable filter does not exempt it, so writable rules override
        /// read-only ones.
        /// </summary>
        internal bool KeepWritable(string filePath, RevisionInfo revInfo)
        {
            if (revInfo != null && revInfo.CheckedOut)
                return true;

            return !NeedSetReadOnly(filePath) ||
                NeedKeepWritable(filePath);
        }

        internal void SetReadOnlyAttributes(
            string filePath, RevisionInfo revInfo)
        {
            if (KeepWritable(filePath, revInfo))
            {
                BaseServices.SetNonReadOnlyAttributes(filePath);
                return;
            }

            BaseServices.SetReadOnlyAttributes(filePath);
        }

        bool NeedSetReadOnly(string filePath)
        {
            if (mbSetFilesAsReadonly)
                return true;

            if (mReadOnlyFilter == null)
                return false;

            return mReadOnlyFilter.SetAsReadOnly(filePath);
        }

        bool NeedKeepWritable(string filePath)
        {
            if (mWritableFilter == null)
                return false;

            return mWritableFilter.KeepWritable(filePath);
        }
    }
}
