/*
 * Resolves label specs to repository objects and runs label operations through the server's marker
 * handler: delete, rename, apply a label to a changeset, and update a label's stored object.
 * DeleteLabel and the spec-based RenameLabel follow the same sequence. They parse the spec text,
 * resolve its repository, resolve the label id, and throw a CmException at the first step that
 * fails. The id-based RenameLabel checks the new name before renaming and reads the label back
 * afterwards. Failures surface as exceptions rather than as return codes.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public static class Labeler
    {
        public static void DeleteLabel(RepositoryInfo repInfo, string labelSpecStr)
        {
            var specGenerator = new SpecGenerator();

            var lbSpec = specGenerator.GenMarkerSpec(false, labelSpecStr);

            if (lbSpec == null)
                throw new CmException("INCORRECT_LB_CLIENT_SPEC", labelSpecStr);

            var specResolver = new SpecResolver(repInfo);

            var lbSpecRepInfo = specResolver.GetRepInfo(lbSpec.repSpec);

            if (lbSpecRepInfo == null)
                throw new CmException("NO_REP_FOR_CLIENT_SPEC",
                    labelSpecStr, "lb:BL001@rep:default@localhost:8084");

            // An id of -1 from the resolver means no such label exists in the resolved repository,
            // and it is reported as LB_NOT_FOUND.
            var lbId = specResolver.GetObjectIdFromSpec(lbSpec);

            if (lbId == -1)
                throw new CmException("LB_NOT_FOUND", labelSpecStr);

            CmConnection.Get().GetMarkerHandler(lbSpecRepInfo.Server).
                DeleteMarker(lbSpecRepInfo.Id, lbId);
        }

        public static bool LabelChangeset(
            ICmdNotifier cmdNotifier,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            long mkId, long csetId)
        {
            // With a workspace, labeling is refused while there are pending changes, and a csetId
            // of -1 is replaced by the changeset loaded in that workspace. Without a workspace,
            // csetId is used exactly as passed.
            if (wkInfo != null)
            {
                IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

                if (wkTreeHandler.HasChanges(wkInfo))
                    throw new CmClientException("WORKSPACE_WITH_CHANGES_APPLING_LABEL");

                if (csetId == -1)
                {
                    ApplicableWorkspaceCommandsChecker.CheckCommand(
                        wkInfo, WorkspaceCommandType.Standard);

                    csetId = wkTreeHandler.GetLoadedChangeset(wkInfo);
                }
            }

            SpecResolver specResolver = new SpecResolver();
            RepositoryInfo repInfo = specResolver.GetRepInfo(repSpec);

            CmConnection.Get().GetMarkerHandler(repSpec.Server).
                MarkChangeset(repInfo.Id, mkId, csetId);

            // The notifier is optional; when one is given it receives the localized success
            // message and the changeset id as the displayed object.
            if (cmdNotifier != null)
            {
                Notify(cmdNotifier, false,
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CmdMsgLabelCorrectlyLabeled, csetId),
                    csetId.ToString());
            }

            return true;
        }

        /// <summary>
        /// Returns 0 on success because every failure is thrown, so the rename command can pass
        /// this value straight out as its exit code. The MarkerInfo returned by the id-based
        /// overload is discarded here.
        /// </summary>
        public static int RenameLabel(RepositoryInfo repInfo, string labelSpec, string newName)
        {
            var specGenerator = new SpecGenerator();

            var lbSpec = specGenerator.GenMarkerSpec(false, labelSpec);

            if (lbSpec == null)
                throw new CmException("INCORRECT_LB_CLIENT_SPEC", labelSpec);

            var specResolver = new SpecResolver(repInfo);

            var lbSpecRepInfo = specResolver.GetRepInfo(lbSpec.repSpec);

            if (lbSpecRepInfo == null)
                throw new CmException("NO_REP_FOR_CLIENT_SPEC",
                    labelSpec, "lb:BL001@rep:default@localhost:8084");

            var lbId = specResolver.GetObjectIdFromSpec(lbSpec);

            if (lbId == -1)
                throw new CmException("LB_NOT_FOUND", labelSpec);

            RenameLabel(lbSpecRepInfo, lbId, newName);

            return 0;
        }

        public static MarkerInfo RenameLabel(
            RepositoryInfo lbSpecRepInfo, long lbId, string newName)
        {
            // The new name is checked first (at most 100 characters, then the label naming rules)
            // before any server call, so a rejected name leaves the label untouched.
            ArgumentsCheck.CheckFieldSize(
                newName, LocalizedField.GetMkNameField(), 100);
            ArgumentsCheck.CheckLabelName(
                newName, LocalizedField.GetMkNameField());

            IMarkerHandler markerHandler =
                CmConnection.Get().GetMarkerHandler(lbSpecRepInfo.Server);
            markerHandler.RenameMarker(lbSpecRepInfo.Id, lbId, newName);

            // The marker is read back after the rename, so the caller gets the server's state
            // rather than a locally built object.
            return markerHandler.GetMarkerInfo(lbSpecRepInfo.Id, lbId);
        }

        internal static void UpdateComment(
            RepositoryInfo repInfo,
            MarkerInfo lbInfo)
        {
            CmConnection.Get().GetItemHandler(repInfo.Server).
                UpdateObject(repInfo.Id, lbInfo);
        }

        static void Notify(ICmdNotifier cmdNotifier, bool bError, string msg, string element)
        {
            cmdNotifier.NotifyMessage(msg);
            // ICmdNotifier displays one object: the labeled element (bError is not passed on).
            cmdNotifier.DisplayObject(element);
        }
    }
}
