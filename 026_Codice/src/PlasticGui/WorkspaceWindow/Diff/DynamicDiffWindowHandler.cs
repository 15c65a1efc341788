/*
 * Tracks the diff windows opened for each workspace window in a static dictionary, so a new diff
 * request can be sent to an open window. Registering adds the window to its owner's list and hooks
 * its close event. Closing removes it and unhooks the event. ShowDiffs reuses a window only when
 * exactly one is registered for that workspace window.
 */
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DynamicDiffWindowHandler
    {
        public static void RegisterDiffWindow(
            IRegisterDiffWindows window, IDiffWindow diffWindow)
        {
            AddDiffWindow(window, diffWindow);
            // The close callback receives the owning workspace window, so WindowClosed can find
            // the right list to remove the window from.
            diffWindow.RegisterCloseEvent(WindowClosed);
        }

        public static void WindowClosed(
            IRegisterDiffWindows wkWindow, IDiffWindow diffWindow)
        {
            RemoveDiffWindow(wkWindow, diffWindow);
            diffWindow.UnregisterCloseEvent();
        }

        /// <summary>
        /// Does nothing when no diff window has ever been registered for the workspace window, or
        /// when zero or several are open. With two open windows, for example, there is no single
        /// window to update, so the request is dropped here.
        /// </summary>
        public static void ShowDiffs(DiffWindowParameters parameters)
        {
            List<IDiffWindow> dynamicDiffWindows = GetDiffWindows(
            parameters.WorkspaceWindow);

            if (dynamicDiffWindows == null)
                return;

            if (dynamicDiffWindows.Count != 1)
                return;

            dynamicDiffWindows[0].Update(parameters);
        }

        static void AddDiffWindow(
            IRegisterDiffWindows wkWindow, IDiffWindow diffWindow)
        {
            List<IDiffWindow> dynamicDiffWindows = GetDiffWindows(wkWindow);

            if (dynamicDiffWindows == null)
            {
                dynamicDiffWindows = new List<IDiffWindow>();
                // The list is created on the first registration for a workspace window and stays
                // in the dictionary after its windows close, so later it may be empty rather than
                // missing.
                mDiffWindows.Add(wkWindow, dynamicDiffWindows);
            }

            dynamicDiffWindows.Add(diffWindow);
        }

        static void RemoveDiffWindow(
            IRegisterDiffWindows wkWindow, IDiffWindow diffWindow)
        {
            List<IDiffWindow> dynamicDiffWindows = GetDiffWindows(wkWindow);

            if (dynamicDiffWindows == null)
                return;

            dynamicDiffWindows.Remove(diffWindow);
        }

        static List<IDiffWindow> GetDiffWindows(IRegisterDiffWindows wkWindow)
        {
            List<IDiffWindow> result;
            if (!mDiffWindows.TryGetValue(wkWindow, out result))
                return null;

            return result;
        }

        /// <summary>
        /// Shared by all callers; the owning workspace window is the dictionary key.
        /// </summary>
        static Dictionary<IRegisterDiffWindows, List<IDiffWindow>> mDiffWindows =
            new Dictionary<IRegisterDiffWindows, List<IDiffWindow>>();
    }
}
