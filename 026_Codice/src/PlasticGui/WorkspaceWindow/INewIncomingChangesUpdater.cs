/*
 * Contract for an updater of new incoming changes whose Update takes the current time as a
 * DateTime parameter.
 */
using System;

namespace PlasticGui.WorkspaceWindow
{
    public interface INewIncomingChangesUpdater
    {
        void Update(DateTime now);
    }
}
