/*
 * A base class with a public object id that defaults to -1.
 */
namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceObjectBase
    {
        public long ObjId = -1;
    }
}
