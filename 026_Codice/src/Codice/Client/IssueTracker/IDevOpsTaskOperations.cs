/*
 * Task operations against a tracker: check the connection, read or set a task's status, and find
 * task ids by status.
 */
using System.Collections.Generic;

namespace Codice.Client.IssueTracker
{
    public interface IDevOpsTaskOperations
    {
        bool CheckConnection();

        string GetStatus(string taskId);

        bool UpdateStatus(string taskId, string status);

        List<string> FindTaskIdsByStatus(string status);
    }
}
