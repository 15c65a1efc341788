/*
 * Client view of an xlink that adds a changeset id, where -1 means unresolved. It writes the xlink
 * in three text forms, for client specs, for extensions and for reading, and copies itself into
 * other ClientXlink instances.
 */
using Codice.CM.Common.Tree;

namespace Codice.Client.Commands.Xlinks
{
    public class ClientXlink : Xlink
    {
        public long ChangesetId = -1L;

        public bool IsUnresolved { get { return ChangesetId == UNRESOLVED_CSET; } }

        public static bool IsClientXlink(Xlink xlink)
        {
            return xlink is ClientXlink;
        }

        /// <summary>
        /// Null and non-client xlinks give false; only a ClientXlink holding -1 gives true.
        /// </summary>
        public static bool IsUnresolvedClientXlink(Xlink xlink)
        {
            if (xlink == null)
                return false;

            if (!IsClientXlink(xlink))
                return false;

            return ((ClientXlink)xlink).IsUnresolved;
        }

        public string GetClientSpec()
        {
            string spec = Writable ? XlinkConstants.WRITABLE_XLINK :
                                     XlinkConstants.READONLY_XLINK;

            return string.Format("{0}{1}:{2}@{3}@{4}@{5}",
                                 spec, Name, Root, ChangesetId, RepSpec.Name, RepSpec.Server);
        }

        /// <summary>
        /// A relative repository or server gets the " [relative] " marker in front, and an
        /// unresolved xlink still shows -1 after cs:.
        /// </summary>
        public string GetSpecForExtensions()
        {
            string spec = Writable ? "-> " + XlinkConstants.WRITABLE + " ->" :
                                     "-> " + XlinkConstants.READONLY + " ->";

            string repSpecName = RepSpec.Name;
            string repSpecServer = RepSpec.Server;

            if (RelativeRepository)
                repSpecName = RELATIVE_CLAUSE + repSpecName;

            if (RelativeServer)
                repSpecServer = RELATIVE_CLAUSE + repSpecServer;

            return string.Format("({0} {1} {2} cs: {3} rep:{4} on: {5})",
                                 Name, spec, Root, ChangesetId, repSpecName, repSpecServer);
        }

        public string GetReadableSpec()
        {
            string spec = Writable ? "-> " + XlinkConstants.WRITABLE :
                                     "-> " + XlinkConstants.READONLY;

            if (IsUnresolved)
                spec += UNRESOLVED_CLAUSE;

            spec += " ->";

            string repSpecName = RepSpec.Name;
            string repSpecServer = RepSpec.Server;

            if (RelativeRepository)
                repSpecName = RELATIVE_CLAUSE + repSpecName;

            if (RelativeServer)
                repSpecServer = RELATIVE_CLAUSE + repSpecServer;

            // An unresolved xlink holds -1 as its changeset id, so the changeset GUID is shown
            // instead.
            string identifier = IsUnresolved ? ChangesetGuid.ToString() : ChangesetId.ToString();

            return string.Format("{0} {1} {2} {3}@{4}@{5}",
                                 Name, spec, Root, identifier, repSpecName, repSpecServer);
        }

        /// <summary>
        /// Calls the ClientXlink overload of Copy, so ChangesetId is copied along with the base
        /// fields.
        /// </summary>
        public ClientXlink CloneClientXlink()
        {
            ClientXlink result = new ClientXlink();
            Copy(result);
            return result;
        }

        /// <summary>
        /// The argument's static type is Xlink, so the Xlink Copy is chosen even for a ClientXlink,
        /// not the overload below that also sets ChangesetId.
        /// </summary>
        public static ClientXlink Clone(Xlink xlink)
        {
            ClientXlink result = new ClientXlink();
            xlink.Copy(result);
            return result;
        }

        /// <summary>
        /// Copying onto itself does nothing; otherwise the changeset id is set and then the base
        /// fields.
        /// </summary>
        public void Copy(ClientXlink dstXlink)
        {
            if (this == dstXlink)
                return;

            dstXlink.ChangesetId = ChangesetId;

            base.Copy(dstXlink);
        }

        public const long UNRESOLVED_CSET = -1L;

        const string RELATIVE_CLAUSE = " [relative] ";
        const string UNRESOLVED_CLAUSE = " [unresolved]";
    }
}
