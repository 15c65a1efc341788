/*
 * Keeps one process-wide GuiHelpEvents instance behind a lock. Initialize loads it from the saved
 * events file and returns a saver built on the same instance. Get returns the instance, and if
 * Initialize has not run it creates an empty one.
 */
using Codice.CM.Client.Gui;
using PlasticGui.Help;

namespace Codice.CM.Client.Gui
{
    public static class PlasticHelpEvents
    {
        public static SaveGuiHelpEvents Initialize()
        {
            string savedEventsPath = SaveGuiHelpEvents.GetPlasticFilePath();

            GuiHelpEvents events =
                GuiHelpEvents.InitFromFile(savedEventsPath);

            lock (mLock)
            {
                mEvents = events;

                return SaveGuiHelpEvents.Init(savedEventsPath, events);
            }
        }

        public static GuiHelpEvents Get()
        {
            lock (mLock)
            {
                if (mEvents == null)
                    mEvents = GuiHelpEvents.BuildEmpty();

                return mEvents;
            }
        }

        static object mLock = new object();
        static GuiHelpEvents mEvents;
    }
}
