using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Acl
{
    /// <summary>
    /// An object spec of an acl command with the server it names.
    /// </summary>
    public class ExtendedObjSpec
    {
        public ObjectSpec ObjSpec;
        public string Server;
    }
}
