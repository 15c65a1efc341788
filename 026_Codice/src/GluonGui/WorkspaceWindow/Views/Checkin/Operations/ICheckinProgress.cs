/*
 * A progress snapshot for a checkin and the display that uses it. ShowProgress opens the display,
 * RefreshProgress updates it from a snapshot, and EndProgress closes it.
 */
using Codice.Client.BaseCommands;

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public struct CheckinProgressData
    {
        public string TotalProgressText;
        public int TotalProgressValue;

        public string CurrentBlockText;
        public int CurrentBlockProgressValue;

        public string ProgressText;
        /// <summary>
        /// Says whether the current-block text and value are meant to be shown.
        /// </summary>
        public bool bShowCurrentBlock;
    }

    public interface ICheckinProgress
    {
        void ShowProgress();

        void RefreshProgress(CheckinProgressData checkinProgressData);

        void EndProgress();
    }
}
