using Codice.CM.Common;
using PlasticPipe;

namespace Codice.Client.Common.Connection
{
    /// <summary>
    /// Asks the user for a user and password through the credentials dialog that the GUI
    /// registers (PlasticMethodExceptionHandling.InitializeAskCredentialsUi) and turns the answer
    /// into credentials for the server's working mode.
    /// </summary>
    public static class AskCredentialsToUser
    {
        public enum Reason
        {
            ConnectToServer,
            ResolveCloudRegion
        }

        /// <summary>
        /// What the credentials dialog hands back. Result is false when the user cancelled it.
        /// </summary>
        public class DialogData
        {
            public bool Result;
            public string User;
            public string Password;
            public bool StoreProfile;
        }

        public interface IGui
        {
            DialogData AskUserForCredentials(
                string server, SEIDWorkingMode serverWorkingMode, Reason reason);
        }

        /// <summary>
        /// Returns null when there is no dialog to ask with or the user cancelled it. User and
        /// password modes log in with what the user typed; the rest log in as the current user.
        /// </summary>
        public static Credentials GetCredentials(
            IGui gui,
            PlasticServer server,
            SEIDWorkingMode serverWorkingMode,
            Reason reason,
            Codice.Client.Common.Connection.GetCredentials.IGetCredentials getCredentials,
            out bool userAskedToStoreProfile,
            out string userName,
            out string password)
        {
            userAskedToStoreProfile = false;
            userName = null;
            password = null;

            if (gui == null)
                return null;

            DialogData data = gui.AskUserForCredentials(
                server.OriginalUrl, serverWorkingMode, reason);

            if (data == null || !data.Result)
                return null;

            userAskedToStoreProfile = data.StoreProfile;
            userName = data.User;
            password = data.Password;

            if (serverWorkingMode == SEIDWorkingMode.UPWorkingMode)
                return getCredentials.FromUpServer(server, userName, password);

            if (serverWorkingMode == SEIDWorkingMode.LDAPWorkingMode)
                return getCredentials.FromLdapServer(server, userName, password);

            return getCredentials.FromNotUserPasswordMode(server, serverWorkingMode);
        }
    }
}
