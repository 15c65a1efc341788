// The console's prompt for the user and password a server asks for (configureclient, or a command whose stored
// credentials the server refuses), asked as the configuration prompts ask for their values. At the end of input the
// answer is "cancelled", so no command waits on closed input.
using System;

using Codice.Client.Common.Connection;
using Codice.CM.Common;
using Codice.CM.ConfigureHelper;
using Codice.Utils;

public class ConsoleAskCredentials : AskCredentialsToUser.IGui
{
    public AskCredentialsToUser.DialogData AskUserForCredentials(
        string server, SEIDWorkingMode serverWorkingMode, AskCredentialsToUser.Reason reason)
    {
        bool bLdap = serverWorkingMode == SEIDWorkingMode.LDAPWorkingMode;
        AskCredentialsToUser.DialogData data = new AskCredentialsToUser.DialogData();

        data.User = ReadValue(bLdap ?
            ConfigureHelperLocalization.Name.LdapUser : ConfigureHelperLocalization.Name.UpUserName, false);
        if (data.User == null)
            return data;

        data.Password = ReadValue(bLdap ?
            ConfigureHelperLocalization.Name.LdapPassword : ConfigureHelperLocalization.Name.UpPassword, true);
        data.Result = data.Password != null;
        return data;
    }

    static string ReadValue(ConfigureHelperLocalization.Name prompt, bool bIsPassword)
    {
        Console.Write(ConfigureHelperLocalization.GetString(prompt) + ": ");
        return bIsPassword ? ConsoleUtils.ReadPassword() : Console.ReadLine();
    }
}
