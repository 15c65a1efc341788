/*
 * Collects one output row per listed item and writes them all at the end. AppendToBuffer turns
 * each LsDisplayObject into an LsDisplayGenericObject, filling fields by status: not loaded,
 * controlled or private. FlushOutput must run once every item has been appended. It either
 * serializes the whole buffer as XML, or pads every Location to the widest one and formats each
 * row with the user format string. Nothing reaches the notifier before that flush.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Ls
{
    internal class LsDisplay
    {
        internal LsDisplay(string format, ICmdNotifier cmdNotifier,
                           XmlOutputConfig xmlOuputConfig)
        {
            mFormat = format;
            mCmdNotifier = cmdNotifier;
            mXmlOutputConfig = xmlOuputConfig;
            mLsResults = new LsDisplayGenericObjects();
        }

        internal void AppendToBuffer(LsDisplayObject displayObject)
        {
            mLsResults.LsItems.Add(GetDisplayGenericObject(displayObject));
        }

        void NotifyMessage(LsDisplayGenericObject lsResult)
        {
            // Argument positions are fixed and match the numbers LsFormatter assigns to field
            // names: Size is {0}, Location {3}, Name {5}, Branch {21} and TransformerRule {25}.
            string sMessage = string.Format(mFormat,
                lsResult.Size, lsResult.Date, lsResult.Type, lsResult.Location,
                lsResult.Checkout, lsResult.Name, lsResult.Changeset,
                lsResult.CurrentPath, lsResult.Repository, lsResult.Owner,
                lsResult.FormattedSize,
                lsResult.RevId, lsResult.ParentRevId, lsResult.ItemId,
                lsResult.BrId, lsResult.RepId, lsResult.Server,
                lsResult.SymlinkTarget, lsResult.Hash, lsResult.Chmod, lsResult.WkPath,
                lsResult.Branch, lsResult.NewLocation, lsResult.Guid, lsResult.ItemGuid, lsResult.TransformerRule);

            mCmdNotifier.NotifyMessage(sMessage);
        }

        internal void FlushOutput()
        {
            // In XML mode the rows are serialized as they are, so Location is never padded; it is
            // excluded from the XML anyway.
            if (XmlOutputSerializer.IsXmlOutput(mXmlOutputConfig))
            {
                XmlOutputSerializer.Serialize(mXmlOutputConfig, mLsResults);
                return;
            }
            FlushNonXmlOutput();
        }

        LsDisplayGenericObject GetDisplayGenericObject(
            LsDisplayObject displayObject)
        {
            LsDisplayGenericObject lsResult = new LsDisplayGenericObject();
            lsResult.Name = displayObject.Name;
            lsResult.CurrentPath = displayObject.CurrentPath;
            lsResult.WkPath = displayObject.WorkspacePath;
            // Name, paths and permissions are filled for every status before the status-specific
            // fields.
            lsResult.Chmod = FSProtectionConverter.GetUnixPermissionsString(displayObject.Chmod);

            if (displayObject.Status == LsDisplayItemStatus.NotLoaded)
            {
                FillNotLoaded(displayObject, lsResult);
                return lsResult;
            }

            if (displayObject.Status == LsDisplayItemStatus.Controlled)
            {
                FillControlled(displayObject, lsResult);
                return lsResult;
            }

            // Any status other than NotLoaded or Controlled falls through to the private fields.
            FillPrivate(displayObject, lsResult);
            return lsResult;
        }

        void FillNotLoaded(
            LsDisplayObject displayObject,
            LsDisplayGenericObject lsResult)
        {
            // Items that are not loaded get only localized Type and Location texts; size, date and
            // revision fields keep their defaults.
            lsResult.Type = BaseCommandsLocalization.GetString(
                  BaseCommandsLocalization.Name.MsgNotLoaded);

            lsResult.Location = BaseCommandsLocalization.GetString(
                  BaseCommandsLocalization.Name.CmdMsgLsNotloaded);
        }

        void FillControlled(
            LsDisplayObject displayObject,
            LsDisplayGenericObject lsResult)
        {
            lsResult.Date = displayObject.RevInfo.LocalTimeStamp;
            lsResult.Type = StringItemType.GetItemType(displayObject.RevInfo.Type);

            lsResult.Status = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.Controlled);

            lsResult.Size = displayObject.RevInfo.Size.ToString();
            lsResult.FormattedSize = BaseServices.GetFileSizeStr(displayObject.RevInfo.Size);

            // Without branch info, the name is built from the branch id: branch id 5 in changeset
            // 12 gives Branch "id:5" and Location "br:id:5#12".
            string sBranchName = displayObject.BrInfo != null ?
                displayObject.BrInfo.Name :
                "id:" + displayObject.RevInfo.BranchId;

            lsResult.Checkout = displayObject.RevInfo.CheckedOut ? "CO" : "";
            lsResult.Branch = sBranchName;

            // A checked out revision shows CO in place of the changeset number. On branch /main
            // this gives br:/main#CO, and otherwise br:/main#12 for changeset 12.
            if (!displayObject.RevInfo.CheckedOut)
            {
                lsResult.Location = string.Format("br:{0}#{1}",
                    sBranchName,
                    displayObject.RevInfo.Changeset);
            }
            else
            {
                lsResult.Location = string.Format("br:{0}#{1}",
                    sBranchName,
                    lsResult.Checkout);
            }

            // NewLocation puts the changeset first, giving 12@/main for the same revision.
            lsResult.NewLocation = string.Format("{0}@{1}",
                displayObject.RevInfo.Changeset, sBranchName);

            //This conditional is needed until the server doesn't use -1 for a CO changeset
            //instead of CM-1.
            lsResult.Changeset = displayObject.RevInfo.CheckedOut ?
                "-1" : displayObject.RevInfo.Changeset.ToString();

            lsResult.Repository = string.Format("rep:{0}",
                displayObject.RepSpec.ToString());

            // Owner holds an id, which UserInfo turns into a name against the default server.
            lsResult.Owner = UserInfo.Get()
                .GetNameFromSeidOnDefaultServer(displayObject.RevInfo.Owner);

            lsResult.Guid = displayObject.Guid.ToString();
            lsResult.ItemGuid = displayObject.ItemGuid.ToString();

            // New in 3.0
            lsResult.RevId = displayObject.RevInfo.Id.ToString();
            lsResult.ParentRevId = displayObject.RevInfo.ParentId.ToString();
            lsResult.ItemId = displayObject.RevInfo.ItemId.ToString();
            lsResult.BrId = displayObject.RevInfo.BranchId.ToString();
            lsResult.RepId = displayObject.RevInfo.RepId.ToString();
            lsResult.Server = displayObject.RepSpec.Server;
            lsResult.Hash = displayObject.RevInfo.Hash;

            if (displayObject.TransformerRule != null)
                lsResult.TransformerRule = displayObject.TransformerRule.ToString();

            // The arrow prefix lets a format such as <name><symlinktarget> print name -> target;
            // with no target the field stays empty.
            if (displayObject.SymlinkTarget != null)
                lsResult.SymlinkTarget = " -> " + displayObject.SymlinkTarget;
        }

        void FillPrivate(
            LsDisplayObject displayObject,
            LsDisplayGenericObject lsResult)
        {
            // Private items have no revision, so date, type and size come straight from the
            // display object.
            lsResult.Date = displayObject.Date;
            lsResult.Type = displayObject.Type;
            lsResult.Status = BaseCommandsLocalization.GetString(
                     BaseCommandsLocalization.Name.Private);

            lsResult.Size = displayObject.Size.ToString();
            lsResult.FormattedSize = BaseServices.GetFileSizeStr(displayObject.Size);

            lsResult.Location = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MsgPrivate);

            if (displayObject.SymlinkTarget != null)
                lsResult.SymlinkTarget = " -> " + displayObject.SymlinkTarget;
        }

        /// <summary>
        /// This method NEEDS to be executed after all the commands has finished
        /// </summary>
        void FlushNonXmlOutput()
        {
            //First set the Location field to a fixed size
            int iMaxLocationLength = GetMaxLocationLength();
            // Doubled braces escape literal braces, so a widest location of 16 characters yields
            // the format {0,-16}, which left-aligns the text and pads it with spaces.
            string fixedWidthLocation = string.Format("{{0,-{0}}}", iMaxLocationLength);
            foreach (LsDisplayGenericObject lsResult in mLsResults.LsItems)
            {
                // Padding every location to the same width keeps the columns after it aligned.
                lsResult.Location = string.Format(fixedWidthLocation, lsResult.Location);
                NotifyMessage(lsResult);
            }
        }

        int GetMaxLocationLength()
        {
            // Each fill method sets Location, so every buffered row has a value to measure. With
            // no rows the width stays 0 and nothing is printed.
            int iLength = 0;
            foreach (LsDisplayGenericObject lsResult in mLsResults.LsItems)
            {
                if (lsResult.Location.Length > iLength)
                    iLength = lsResult.Location.Length;
            }
            return iLength;
        }

        LsDisplayGenericObjects mLsResults;
        string mFormat;
        ICmdNotifier mCmdNotifier;
        XmlOutputConfig mXmlOutputConfig;
    }
}
