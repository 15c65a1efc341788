/*
 * Pulls the repository part out of an object spec: everything after the first '@' is parsed as a
 * repository spec, and a spec with no '@' gets the default.
 */
using System;

using Codice.CM.Common;
using Codice.Client.Common.Specs.Generators;

namespace Codice.Client.Common.Specs
{
    internal static class ExtractRepSpecFromSpec
    {
        internal static RepositorySpec Extract(
            string spec,
            RepositorySpec defaultRepSpec,
            string defaultServer)
        {
            // rep:myrep@rep:myrep@repserver:192.168.0.14:8084
            // rep:myrep@repserver:192.168.0.14:8084@@
            // br:/main@rep:myrep@repserver:localhost:8086

            int repSpecSeparatorIndex = spec.IndexOf("@");

            if (repSpecSeparatorIndex < 0)
                return defaultRepSpec;

            // For br:/main@rep:myrep@repserver:localhost:8086 this passes
            // rep:myrep@repserver:localhost:8086; if that fails to parse, the result is null, not
            // the default.
            string strRepSpec = spec.Substring(repSpecSeparatorIndex+1);

            // rep:myrep@rep:myrep@repserver:192.168.0.14:8084
            //               ^----^

            return RepositorySpecGenerator.Gen(false, strRepSpec, defaultServer);
        }
    }
}
