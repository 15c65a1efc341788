/*
 * Supplies the IUnixDiskAccess implementation as a new NetUnixDiskAccess on each call.
 */
using Mono.Unix;

namespace Codice.Client.BaseCommands
{
	internal class UnixDiskAccessFactory
	{
		internal static IUnixDiskAccess GetFSResolver()
		{
			return new NetUnixDiskAccess();
		}
	}
}
