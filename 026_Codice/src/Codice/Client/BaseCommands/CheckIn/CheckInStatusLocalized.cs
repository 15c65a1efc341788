/*
 * Turns the checkin stage held by the base status into user-facing text. It maps each known
 * EnumCheckinStatus value to a BaseCommandsLocalization entry instead of the base class's plain
 * enum-name string.
 */
using System;
using System.Text;

using Codice.Client.Commands.CheckIn;

namespace Codice.Client.BaseCommands.CheckIn
{
    /// <summary>
    /// GetCheckinStatus builds instances of this class, so every status snapshot it returns reports
    /// localized text.
    /// </summary>
    public class CheckInStatusLocalized: CheckinStatus
    {
        public override string StatusString
        {
            get
            {
                // Stages without a case here fall to the default and show as an empty string
                // rather than the enum name. One example is eciPreStart, which
                // CheckinGenericOperation.Run sets while generating data.
                switch (Status)
                {
                    case EnumCheckinStatus.eciStarting:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusStarting);

                    case EnumCheckinStatus.eciGeneratingData:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusGeneratingdata);

                    case EnumCheckinStatus.eciValidating:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusValidating);

                    case EnumCheckinStatus.eciUploading:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusUploading);

                    case EnumCheckinStatus.eciConfirming:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusConfirming);

                    case EnumCheckinStatus.eciRestoringFilePermissions:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusRestoringpermissions);

                    case EnumCheckinStatus.eciCancelling:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusCancelling);

                    case EnumCheckinStatus.eciFinished:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CheckinStatusFinished);

                    default:
                        return String.Empty;
                }
            }
        }
    }
}
