/*
 * Keeps one MovedReferencesBuilder per mount point, created the first time it is requested, and
 * resolves moved references for all of them with a single call.
 */
namespace Codice.Client.Common
{
    using System.Collections.Generic;

    using Codice.Client.Commands.Mount;
    using Codice.CM.Common.Serialization;

    public class MovedReferencesBuilders
    {
        /// <summary>
        /// Calls each builder held at that moment, so it should run after every moved node has been
        /// registered.
        /// </summary>
        public void ResolveMoveReferences()
        {
            foreach (MovedReferencesBuilder builder in mRefsBuilders.Values)
            {
                builder.ResolveMoveReferences();
            }
        }

        /// <summary>
        /// Equal mount ids get the same builder; a new one is created and stored on first use.
        /// </summary>
        public MovedReferencesBuilder GetMovedReferencesBuilder(
            MountPointId mountId)
        {
            MovedReferencesBuilder result;
            if (mRefsBuilders.TryGetValue(mountId, out result))
                return result;

            result = new MovedReferencesBuilder();
            mRefsBuilders.Add(mountId, result);

            return result;
        }

        Dictionary<MountPointId, MovedReferencesBuilder> mRefsBuilders =
            new Dictionary<MountPointId, MovedReferencesBuilder>();
    }
}
