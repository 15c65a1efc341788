/*
 * Prints tube share listings through the notifier, one message per repository and user pair.
 * Remote shares print as "repo@tube:user access" and local shares as "repo user access".
 */
using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    internal static class TubeCmdListPrinter
    {
        internal static void PrintRemotelySharedRepositories(
            List<TubeClient.TubeUserRepList> repsGroupedByUser,
            ICmdNotifier notifier)
        {
            foreach (TubeClient.TubeUserRepList tubeUserRepList in repsGroupedByUser)
            {
                foreach (TubeClient.TubeRepInfo tubeRepInfo in tubeUserRepList.RepoList)
                {
                    // For example repository "code" shared by tube user "user1" with both access
                    // types prints "code@tube:user1 pull,push".
                    notifier.NotifyMessage(
                        string.Format("{0}@{1}{2} {3}",
                        tubeRepInfo.RepInfo.Name,
                        "tube:",
                        tubeUserRepList.Tube.Name,
                        GetAccessTypeString(tubeRepInfo.AccessType)));
                }
            }
        }

        internal static void PrintLocallySharedRepositories(
            List<TubeClient.LocalRepUserList> repsWithUsers,
            ICmdNotifier notifier)
        {
            foreach (TubeClient.LocalRepUserList repWithUsers in repsWithUsers)
            {
                foreach (TubeClient.TubeUserWithAccess tubeWithAccess in repWithUsers.UserList)
                {
                    notifier.NotifyMessage(
                        string.Format("{0} {1} {2}",
                            repWithUsers.RepInfo.Name,
                            tubeWithAccess.User.Name,
                            GetAccessTypeString(
                                tubeWithAccess.Access)));
                }
            }
        }

        /// <summary>
        /// Returns "none" for None, "pull" or "push" for one flag, and "pull,push" when both are
        /// set, with pull always first. A non-None value with neither flag returns null.
        /// </summary>
        static string GetAccessTypeString(TubeClient.AccessType accessType)
        {
            if (accessType == TubeClient.AccessType.None)
                return "none";

            string accessTypeStr = null;

            if ((accessType & TubeClient.AccessType.Pull)
              == TubeClient.AccessType.Pull)
                accessTypeStr = "pull";

            if ((accessType & TubeClient.AccessType.Push)
                == TubeClient.AccessType.Push)
                accessTypeStr = accessTypeStr == null ? "push" : accessTypeStr + ",push";

            return accessTypeStr;
        }
    }
}
