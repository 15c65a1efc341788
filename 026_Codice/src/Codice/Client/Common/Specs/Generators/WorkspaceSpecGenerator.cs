/*
 * Parses wk:name[@machine] into a WorkspaceSpec, using the local machine name when no machine is
 * given.
 */
using System;

using Codice.CM.Common;

using Codice.Client.Common.Specs.Generators;
using Codice.Utils;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class WorkspaceSpecGenerator
    {
        internal static WorkspaceSpec Gen(string spec)
        {
            if (!spec.StartsWith("wk:"))
                return null;

            string newSpec = spec.Substring("wk:".Length, spec.Length - "wk:".Length);

            // A leading '@', as in wk:@mymachine, leaves no workspace name and is rejected below.
            int clientMachineSeparatorIndex = newSpec.IndexOf('@');

            string clientMachine = string.Empty;

            // example: @mymachine
            if (clientMachineSeparatorIndex == 0)
                return null;

            if (clientMachineSeparatorIndex == -1)
            {
                // wk:myworkspace
                clientMachine = CmEnvironment.MachineName;
            }
            else
            {
                // wk:myworkspace@mymachine
                clientMachine = newSpec.Substring(clientMachineSeparatorIndex + 1);
                // The machine takes everything after the first '@': wk:a@b@c gives workspace a on
                // machine b@c, and wk:a@ gives an empty machine.
                newSpec = newSpec.Substring(0, clientMachineSeparatorIndex);
            }

            return new WorkspaceSpec
            {
                ClientMachine = clientMachine,
                WorkspaceName = newSpec
            };
        }
    }
}
