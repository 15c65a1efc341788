/*
 * Serializes a workspace status result to XML through the configured output serializer.
 * PrintOutput builds one of two serializable shapes: a flat list of changes when there are no
 * changelists, or a list of changelists each holding its own changes. Both shapes share a base
 * with the workspace statuses and configuration, filled after the shape is chosen. Changes are
 * turned into printable entries group by group, so their order follows the pending-change groups
 * rather than the input order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    /// <summary>
    /// Holds the workspace path, XML settings and printer parameters for the lifetime of the
    /// printer; each PrintOutput call builds a fresh object, so no output state carries between
    /// calls.
    /// </summary>
    internal class XmlWorkspaceStatusPrinter : IWorkspaceStatusPrinter
    {
        public XmlWorkspaceStatusPrinter(
            string wkPath,
            Commands.XmlOutputConfig xmlConfig,
            WorkspaceStatusPrinterParams printerParams)
        {
            mWkPath = wkPath;
            mXmlConfig = xmlConfig;
            mPrinterParams = printerParams;
        }

        public void PrintOutput(WorkspaceStatusOutput output)
        {
            XmlBaseStatusOutput xmlObject = BuildObjectToSerialize(output);

            XmlOutputSerializer.Serialize(mXmlConfig, xmlObject);
        }

        /// <summary>
        /// A null or empty changelist collection selects the flat layout; any changelist present
        /// switches the whole output to the changelist layout.
        /// </summary>
        XmlBaseStatusOutput BuildObjectToSerialize(WorkspaceStatusOutput output)
        {
            XmlBaseStatusOutput xmlObject = null;

            if (output.ChangeLists == null || output.ChangeLists.Count == 0)
                xmlObject = BuildStatusOutput(output);
            else
                xmlObject = BuildChangeListStatusOutput(output);

            // Runs after either builder so both shapes carry the same workspace status and
            // configuration data.
            FillBaseStatusOutput(xmlObject, output);

            return xmlObject;
        }

        /// <summary>
        /// With no status changes the Changes list stays null, so the flat output then holds only
        /// the base fields.
        /// </summary>
        XmlBaseStatusOutput BuildStatusOutput(WorkspaceStatusOutput output)
        {
            XmlStatusOutput xmlObject = new XmlStatusOutput();
            if (!output.HasStatusResultChanges())
                return xmlObject;

            // The list must exist before AddChanges, which appends to it without creating it.
            xmlObject.Changes = new List<StatusChangeInfo>();
            IList<StatusChangeInfo> printableChanges =
                GetPrintableChanges(
                    output.StatusResult.Changes,
                    output.ChangesMergeSearcher,
                    mWkPath, mPrinterParams);

            xmlObject.AddChanges(printableChanges);

            return xmlObject;
        }

        /// <summary>
        /// Each valid changelist becomes one XmlChangeList; its changes come from the changelist
        /// itself, not from the overall status result.
        /// </summary>
        XmlBaseStatusOutput BuildChangeListStatusOutput(WorkspaceStatusOutput output)
        {
            XmlChangeListStatusOutput xmlObject = new XmlChangeListStatusOutput();
            if (output.ChangeLists == null || output.ChangeLists.Count == 0)
                return xmlObject;

            xmlObject.ChangeLists = new List<XmlChangeList>();
            foreach (Changelist.ChangeList changelist in output.ChangeLists)
            {
                // Changelists that are null or lack their info are skipped instead of stopping the
                // output.
                if (changelist == null || changelist.ChangeListInfo == null)
                    continue;

                XmlChangeList xmlChangelist =
                    GetXmlChangelist(changelist, output.ChangesMergeSearcher);

                xmlObject.ChangeLists.Add(xmlChangelist);
            }

            return xmlObject;
        }

        /// <summary>
        /// Copies name and description and converts the changelist's changes with the same grouping
        /// rules as the flat layout.
        /// </summary>
        XmlChangeList GetXmlChangelist(
            Changelist.ChangeList changeList,
            ChangesMergesSearcher mergeSearcher)
        {
            XmlChangeList xmlChangeList = new XmlChangeList();
            xmlChangeList.Name = changeList.ChangeListInfo.Name;
            xmlChangeList.Description = changeList.ChangeListInfo.Description;
            xmlChangeList.Changes = new List<StatusChangeInfo>();

            xmlChangeList.AddChanges(
                GetPrintableChanges(
                    changeList.Changes, mergeSearcher,
                    mWkPath, mPrinterParams));

            return xmlChangeList;
        }

        /// <summary>
        /// Leaves the base fields unset when their sources are null; the configuration name is
        /// written as "object@repository".
        /// </summary>
        void FillBaseStatusOutput(
            XmlBaseStatusOutput statusOutput, WorkspaceStatusOutput output)
        {
            if (output.WorkspaceStatusList != null)
            {
                statusOutput.WorkspaceStatuses = new List<WorkspaceStatus>();
                // Copies the statuses into a new list so the serialized object does not share the
                // output's list.
                foreach (WorkspaceStatus wStatus in output.WorkspaceStatusList)
                {
                    statusOutput.WorkspaceStatuses.Add(wStatus);
                }
            }

            if (output.WorkspaceConfiguration != null)
            {
                statusOutput.WkConfigType = output.WorkspaceConfiguration.WorkingType;
                statusOutput.WkConfigName =
                    string.Format("{0}@{1}",
                        output.WorkspaceConfiguration.WorkingObject,
                        output.WorkspaceConfiguration.Repository);
            }
        }

        /// <summary>
        /// Splits changes into pending-change groups, skips empty groups, and concatenates each
        /// group's converted entries, passing the change types that group allows so each entry is
        /// built for its group.
        /// </summary>
        static List<StatusChangeInfo> GetPrintableChanges(
            IList<ChangeInfo> changes,
            ChangesMergesSearcher mergeSearcher,
            string wkPath, WorkspaceStatusPrinterParams printerParams)
        {
            List<StatusChangeInfo> changeInfoToReturn = new List<StatusChangeInfo>();
            List<IPrintablePendingChangesGroup> pendingChangesGroups =
                CreatePendingChangesGroupsFromListOfChanges.Create(changes);

            foreach (IPrintablePendingChangesGroup chGroup in pendingChangesGroups)
            {
                if (chGroup.IsEmpty())
                    continue;

                changeInfoToReturn.AddRange(
                    StatusChangeInfoFromChangeInfos.GetList(
                        wkPath,
                        chGroup.GetChanges(),
                        printerParams,
                        mergeSearcher,
                        chGroup.GetAllowedChangeTypesInThisGroup()));
            }

            return changeInfoToReturn;
        }

        string mWkPath;
        Commands.XmlOutputConfig mXmlConfig;
        WorkspaceStatusPrinterParams mPrinterParams;
    }

    /// <summary>
    /// Common XML base; the workspace statuses serialize as a WorkspaceStatus element with one
    /// Status child per entry.
    /// </summary>
    [XmlInclude(typeof(WorkspaceStatus))]
    public abstract class XmlBaseStatusOutput
    {
        [XmlArrayItem("Status", typeof(WorkspaceStatus))]
        [XmlArray("WorkspaceStatus")]
        public List<WorkspaceStatus> WorkspaceStatuses;

        public string WkConfigType;
        public string WkConfigName;
    }

    /// <summary>
    /// Both concrete outputs use the XML type name StatusOutput, so either layout has the same root
    /// type name.
    /// </summary>
    [XmlType(TypeName = "StatusOutput"), XmlInclude(typeof(StatusChangeInfo)), Serializable]
    public class XmlStatusOutput : XmlBaseStatusOutput
    {
        [XmlArrayItem("Change", typeof(StatusChangeInfo))]
        [XmlArray("Changes")]
        public List<StatusChangeInfo> Changes;

        /// <summary>
        /// Appends into Changes, which the caller must have created first.
        /// </summary>
        internal void AddChanges(IList<StatusChangeInfo> chGroupList)
        {
            foreach (StatusChangeInfo chGroup in chGroupList)
            {
                Changes.Add(chGroup);
            }
        }
    }

    /// <summary>
    /// Changelist layout of the output; each changelist appears as a Changelist item under
    /// Changelists.
    /// </summary>
    [XmlType(TypeName = "StatusOutput"), Serializable]
    public class XmlChangeListStatusOutput : XmlBaseStatusOutput
    {
        [XmlArrayItem("Changelist", typeof(XmlChangeList))]
        [XmlArray("Changelists")]
        public List<XmlChangeList> ChangeLists;
    }

    [XmlType(TypeName = "Changelist"), Serializable]
    public class XmlChangeList
    {
        public string Name;
        public string Description;

        [XmlArrayItem("Change", typeof(StatusChangeInfo))]
        [XmlArray("Changes")]
        public List<StatusChangeInfo> Changes;

        internal void AddChanges(IList<StatusChangeInfo> chGroupList)
        {
            foreach (StatusChangeInfo chGroup in chGroupList)
            {
                Changes.Add(chGroup);
            }
        }
    }
}
