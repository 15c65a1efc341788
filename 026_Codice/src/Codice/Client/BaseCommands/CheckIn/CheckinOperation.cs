using System;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;

namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>
    /// Checks in the changes of a workspace: fills the size and hash of the changed items,
    /// uploads their data and confirms the new changeset, mount by mount (xlinks first). A
    /// failure before the changeset is confirmed removes the data already uploaded.
    /// </summary>
    public class CheckinOperation : CheckinGenericOperation
    {
        public CheckinOperation(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        internal override CheckinResult CheckinTree(CheckinData ciData)
        {
            SetStatus(EnumCheckinStatus.eciValidating);
            ExecuteTreeCheckinStep(ciData, new CheckinWithoutResultStep(CheckCheckinPreconditionsStep));

            try
            {
                SetStatus(EnumCheckinStatus.eciUploading);
                ExecuteTreeCheckinStep(ciData, new CheckinWithoutResultStep(UploadDataStep));

                SetStatus(EnumCheckinStatus.eciConfirming);
                CheckinResult result = ExecuteTreeConfirmCheckinStep(ciData);

                SetStatus(EnumCheckinStatus.eciFinished);
                return result;
            }
            catch (Exception e)
            {
                CancelCheckinOperation(ciData, e);
                throw;
            }
        }

        protected override void CheckCheckinPreconditionsStep(CheckinData ciData)
        {
            FillCheckinInfo(ciData);
        }

        protected override void UploadDataStep(CheckinData ciData)
        {
            UploadFiles(ciData);
        }

        protected override CheckinResult ConfirmCheckinStep(CheckinData ciData)
        {
            WkCheckInResult opResult = Confirm(BuildCheckinOperationData(ciData));
            if (opResult.CiError != null)
                throw opResult.CiError;

            ciData.IsCommited = true;

            return CheckinResultConverter.GetResult(ciData, opResult);
        }

        protected virtual WkCheckInResult Confirm(CheckinOperationData ciOpData)
        {
            return mOpHandler.OpCheckIn(ciOpData);
        }
    }
}
