/*
 * Parses a spec string of the form "wkserver:name" into a WorkspaceServerSpec.
 */
using System;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class WorkspaceServerSpecGenerator
    {
        internal static WorkspaceServerSpec Gen(string spec)
        {
            // Any other prefix returns null; a null spec throws.
            if (!spec.StartsWith("wkserver:"))
                return null;

            // Keeps everything after the prefix, e.g. "wkserver:build01" gives "build01", and
            // "wkserver:" alone gives an empty name.
            string serverName = spec.Substring(
                "wkserver:".Length,
                spec.Length - "wkserver:".Length);

            return new WorkspaceServerSpec
            {
                ServerName = serverName
            };
        }
    }
}
