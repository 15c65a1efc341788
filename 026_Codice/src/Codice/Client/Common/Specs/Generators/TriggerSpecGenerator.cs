/*
 * Parses trg:type#position[@server:host] into a TriggerSpec. The server comes from the '@' suffix
 * or falls back to the default. TriggerTypeParser supplies the trigger type and event type, and
 * the position is the number after '#'.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    internal static class TriggerSpecGenerator
    {
        internal static TriggerSpec Gen(
            string spec,
            string defaultServer)
        {
            if (!spec.StartsWith("trg:"))
                return null;

            TriggerSpec retSpec = new TriggerSpec();

            retSpec.Server = ExtractServerFromSpec(spec, defaultServer);

            // For trg:ContentExtender#0@server:localhost:9095 the body becomes ContentExtender#0,
            // which splits into ContentExtender and 0.
            string newSpec = spec.Substring("trg:".Length, spec.Length - "trg:".Length);

            int serverSeparatorIndex = newSpec.IndexOf('@');

            if (serverSeparatorIndex != -1)
                newSpec = newSpec.Substring(0, serverSeparatorIndex);

            // A missing '#' or a non-numeric position throws inside this block and becomes null;
            // parts after a second '#' are ignored.
            try
            {
                string[] trgProps = newSpec.Split('#');
                
                retSpec.trgInfo = new TriggerInfo();

                if (!TriggerTypeParser.Parse(trgProps[0], out retSpec.trgInfo.Type, out retSpec.trgInfo.EventType))
                {
                    return null;
                }

                retSpec.trgInfo.Position = int.Parse(trgProps[1]);
            }
            catch
            {
                return null;
            }

            return retSpec;
        }

        static string ExtractServerFromSpec(
            string spec,
            string defaultServer)
        {
            int serverSeparatorIndex = spec.IndexOf("@");
            if (serverSeparatorIndex < 0) return defaultServer;

            string serverSpec = spec.Substring(serverSeparatorIndex + 1);
            // Only an @server: suffix with text after it replaces the default; @server: alone, or
            // any other suffix, keeps the default.
            if (!serverSpec.StartsWith("server:")) return defaultServer;
            if (!(serverSpec.Length > "server:".Length)) return defaultServer;

            return serverSpec.Substring("server:".Length);
        }
    }
}
