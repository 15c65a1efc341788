/*
 * Resolves the repository and changeset an xlink points to, given the parent repository as either
 * a RepositoryInfo or a RepositorySpec. A relative server or repository takes the missing part
 * from the parent, unless the xlink is a ClientXlink, whose spec is treated as already resolved. A
 * ClientXlink's ChangesetId is used when it is not -1; otherwise the changeset GUID is resolved
 * through ChangesetGuidResolverProvider. ConvertXlinkToClientXlink combines both steps into a
 * ClientXlink with a resolved spec and a numeric changeset id. Get lazily creates one shared
 * instance.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.Commands.Xlinks;

namespace Codice.Client.Common.Xlinks
{
    public class XlinkResolver : IXlinkResolver
    {
        XlinkResolver()
        {
        }

        /// <summary>
        /// The instance is created on the first call, and later calls return the same one.
        /// </summary>
        public static XlinkResolver Get()
        {
            if (mInstance == null)
                mInstance = new XlinkResolver();

            return mInstance;
        }

        public RepositoryInfo GetRepositoryInfo(Xlink xlink, RepositoryInfo parentRepInfo)
        {
            if (HasValidRepositorySpec(xlink))
            {
                return GetRepInfo(xlink.RepSpec);
            }

            // When both server and repository are relative, the parent info is returned as is,
            // with no lookup.
            if (xlink.RelativeServer && xlink.RelativeRepository)
            {
                return parentRepInfo;
            }

            // Only one part is relative here, so a spec mixing xlink and parent values is built
            // and then looked up.
            return GetRepInfo(BuildSolvedRepositorySpec(xlink, parentRepInfo));
        }

        public RepositoryInfo GetRepositoryInfo(Xlink xlink, RepositorySpec parentRepSpec)
        {
            return GetRepInfo(GetValidRepositorySpec(xlink, parentRepSpec));
        }

        public long GetChangesetId(Xlink xlink, RepositoryInfo parentRepInfo)
        {
            long csetId;

            if (TryGetClientXlinkChangesetId(xlink, out csetId))
            {
                return csetId;
            }

            RepositoryInfo repInfo = GetRepositoryInfo(xlink, parentRepInfo);

            // If no cached id applies, the GUID is resolved against the xlink's own repository,
            // not the parent's.
            return GetChangesetId(repInfo, xlink.ChangesetGuid);
        }

        public long GetChangesetId(Xlink xlink, RepositorySpec parentRepSpec)
        {
            long csetId;

            if (TryGetClientXlinkChangesetId(xlink, out csetId))
            {
                return csetId;
            }

            RepositoryInfo repInfo = GetRepositoryInfo(xlink, parentRepSpec);

            return GetChangesetId(repInfo, xlink.ChangesetGuid);
        }

        public long GetChangesetId(RepositoryInfo repInfo, Xlink xlink)
        {
            long csetId;

            if (TryGetClientXlinkChangesetId(xlink, out csetId))
            {
                return csetId;
            }

            return GetChangesetId(repInfo, xlink.ChangesetGuid);
        }

        public long GetChangesetId(RepositoryInfo repInfo, Guid csetGuid)
        {
            return ChangesetGuidResolverProvider.Get().GetChangesetId(
                repInfo,
                csetGuid);
        }

        public ClientXlink ConvertXlinkToClientXlink(Xlink xlink, RepositoryInfo parentRepInfo)
        {
            // An existing ClientXlink is returned itself, not cloned, so changes to the result
            // also change the input.
            if (xlink is ClientXlink)
                return (ClientXlink)xlink;

            ClientXlink clientXlink = ClientXlink.Clone(xlink);

            clientXlink.RepSpec = GetValidRepositorySpec(xlink, parentRepInfo);
            // The original xlink is passed here. It is not a ClientXlink, so its changeset id
            // always comes from the GUID lookup.
            clientXlink.ChangesetId = GetChangesetId(xlink, parentRepInfo);

            return clientXlink;
        }

        public ClientXlink ConvertXlinkToClientXlink(Xlink xlink, RepositorySpec parentRepSpec)
        {
            if (xlink is ClientXlink)
                return (ClientXlink)xlink;

            ClientXlink clientXlink = ClientXlink.Clone(xlink);

            clientXlink.RepSpec = GetValidRepositorySpec(xlink, parentRepSpec);
            clientXlink.ChangesetId = GetChangesetId(xlink, parentRepSpec);

            return clientXlink;
        }

        public bool HasValidRepositorySpec(Xlink xlink)
        {
            // When neither server nor repository is relative, the stored spec is already absolute.
            if (!xlink.RelativeRepository &&
                !xlink.RelativeServer)
                return true;

            // A ClientXlink counts as resolved even with relative flags, because conversion
            // replaces its RepSpec with a solved spec.
            return xlink is ClientXlink;
        }

        public RepositorySpec GetValidRepositorySpec(Xlink xlink, RepositorySpec parenRepSpec)
        {
            if (HasValidRepositorySpec(xlink))
                return xlink.RepSpec;

            return BuildSolvedRepositorySpec(
                xlink,
                parenRepSpec.Name,
                parenRepSpec.Server);
        }

        public RepositorySpec GetValidRepositorySpec(Xlink xlink, RepositoryInfo parentRepInfo)
        {
            if (HasValidRepositorySpec(xlink))
                return xlink.RepSpec;

            return BuildSolvedRepositorySpec(
                xlink,
                parentRepInfo.Name,
                parentRepInfo.Server);
        }

        RepositorySpec BuildSolvedRepositorySpec(Xlink xlink, RepositoryInfo parentRepInfo)
        {
            return BuildSolvedRepositorySpec(
                xlink,
                parentRepInfo.Name,
                parentRepInfo.Server);
        }

        RepositorySpec BuildSolvedRepositorySpec(
            Xlink xlink, string parentRepName, string parentRepServer)
        {
            // Example: with RelativeServer true, RelativeRepository false, xlink spec name "lib"
            // and parent server "s1", the result is Name "lib", Server "s1".
            return new RepositorySpec
            {
                Name = xlink.RelativeRepository ? parentRepName : xlink.RepSpec.Name,
                Server = xlink.RelativeServer ? parentRepServer : xlink.RepSpec.Server
            };
        }

        bool TryGetClientXlinkChangesetId(Xlink xlink, out long csetId)
        {
            // -1 means no id: out for a non-ClientXlink, and the "not set" value checked on a
            // ClientXlink's ChangesetId.
            csetId = -1;

            ClientXlink clientXlink = xlink as ClientXlink;

            if (clientXlink == null)
                return false;

            if (clientXlink.ChangesetId == -1)
                return false;

            csetId = clientXlink.ChangesetId;
            return true;
        }

        RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
        }

        static XlinkResolver mInstance = null;
    }
}
