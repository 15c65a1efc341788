/*
 * Defines the context sent with a connection's first call. Initialize fills in the transaction,
 * machine, organization, security context, credentials, version strings and import author. The
 * interface exposes setters only for the transaction, security context, credentials and import
 * author, which the context change messages also carry.
 */
using System;

using Codice.CM.Common;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// The call context the client sends with the first call of a connection.
    /// </summary>
    public interface ICmCallContextMessage : INetworkMessage
    {
        void SetVersion(byte version);

        void Initialize(
            Guid currentTransaction,
            string machineName,
            string organization,
            CmCallContext.SecurityContext securityCtx,
            Credentials userCredentials,
            string version,
            short fullVersion,
            string importAuthor);

        Guid CurrentTransaction { get; set; }
        CmCallContext.SecurityContext SecurityCtx { get; set; }
        Credentials UserCredentials { get; set; }
        string ImportAuthor { get; set; }
        string Organization { get; }
        string MachineName { get; }
        string Version { get; }
        short FullVersion { get; }
    }
}
