using Mono.Unix;
using Mono.Unix.Native;

// unix filesystem permission management as defined in 'filemodes.h'
// https://opensource.apple.com/source/Libc/Libc-1044.1.2/include/sys/filemodes.h
//
// using classes from Mono.Posix for Net compatibility

namespace Codice.Client.BaseCommands
{
	class UnixPermissions
    {
		// http://man7.org/linux/man-pages/man2/stat.2.html
		const FilePermissions UNIX_WRITABLE_PERMISSIONS =
			FilePermissions.S_IWGRP |
			FilePermissions.S_IWOTH |
			FilePermissions.S_IWUSR;

		/// <summary>
		/// Clears owner, group and other write bits, leaving the rest of the mode. Example: 0644
		/// becomes 0444 and 0775 becomes 0555.
		/// </summary>
		public static int GetItemFSProtection(int prot)
		{
			int readOnlyMask = ~(int)UNIX_WRITABLE_PERMISSIONS;

			return prot & readOnlyMask;
		}

		public static int GetPermissionS_IWUSR()
		{
			return (int)FilePermissions.S_IWUSR;
		}
	}
}
