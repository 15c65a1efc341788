/*
 * Keeps a GuiHelpEvents object saved to a file while the GUI runs. A System.Timers.Timer writes it
 * every 5000 milliseconds, and Stop writes it once more after detaching the timer. Instances are
 * built only through Init. GetPlasticFilePath and GetGluonFilePath give the two file locations
 * inside the "events" subfolder of the user config folder.
 */
using System;
using System.Timers;

using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticGui.Help
{
    public class SaveGuiHelpEvents
    {
        public static SaveGuiHelpEvents Init(string file, GuiHelpEvents events)
        {
            SaveGuiHelpEvents result = new SaveGuiHelpEvents(file, events);
            result.mTimer.Start();
            return result;
        }

        public static string GetPlasticFilePath()
        {
            return GetFilePath(PLASTIC_FILENAME);
        }

        public static string GetGluonFilePath()
        {
            return GetFilePath(GLUON_FILENAME);
        }

        /// <summary>
        /// The handler is detached before the final save, so this last write reflects the events as
        /// they are when Stop is called.
        /// </summary>
        public void Stop()
        {
            mTimer.Stop();
            mTimer.Elapsed -= Timer_Tick;
            SaveEvents(mFile, mEvents, DateTime.Now);
        }

        private SaveGuiHelpEvents(string file, GuiHelpEvents events)
        {
            mFile = file;
            mEvents = events;

            mTimer = new System.Timers.Timer();
            mTimer.Interval = 5000;
            mTimer.Elapsed += Timer_Tick;
            mTimer.Start();
        }

        void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            SaveEvents(mFile, mEvents, DateTime.Now);
        }

        /// <summary>
        /// Failures are logged rather than thrown, so a failed save does not escape the timer
        /// callback or make Stop fail.
        /// </summary>
        static void SaveEvents(string file, GuiHelpEvents events, DateTime now)
        {
            try
            {
                GuiHelpEvents.SaveToFile(file, events, DateTime.Now);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Cannot save GuiHelpEvents to disk: {0}", ex.Message);
                mLog.Debug(ex.StackTrace);
            }
        }

        static string GetFilePath(string fileName)
        {
            return UserConfigFolder.GetSubFolderFile(EVENTS_FOLDER, fileName);
        }

        private GuiHelpEvents mEvents;
        private System.Timers.Timer mTimer;

        private string mFile;

        const string PLASTIC_FILENAME = "plastic-guihelp.conf";
        const string GLUON_FILENAME = "gluon-guihelp.conf";
        const string EVENTS_FOLDER = "events";

        static ILog mLog = LogManager.GetLogger("SaveGuiHelpEvents");
    }
}
