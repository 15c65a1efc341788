/*
 * A context change that carries a security context and an import author, set together in one call.
 */
using Codice.CM.Common;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public interface ISecCtxChange : ICtxChangeMsg
    {
        CmCallContext.SecurityContext GetSecurityCtx();
        string GetImportAuthor();
        void SetSecurityCtx(CmCallContext.SecurityContext ctx, string importAuthor);
    }
}
