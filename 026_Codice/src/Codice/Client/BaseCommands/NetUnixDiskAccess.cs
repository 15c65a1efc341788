/*
 * Reads and changes Unix permission bits and symbolic links through Mono.Unix file-system info
 * objects. Each method builds a fresh info object for its path and keeps no state between calls.
 * The symlink methods use UnixSymbolicLinkInfo, so they act on the link itself rather than on its
 * target.
 */
using System;
using Mono.Unix;
using Mono.Unix.Native;

using Codice.Client.Common;
using Codice.Client.Common.Fs;

namespace Codice.Client.BaseCommands
{
	internal class NetUnixDiskAccess : IUnixDiskAccess
	{
		public int GetItemFSProtection(string path, bool bDir)
		{
			UnixFileSystemInfo fsInfo;
			if (bDir)
			{
				fsInfo = new UnixDirectoryInfo(path);
			}
			else
			{
				// A non-directory symlink is read through UnixSymbolicLinkInfo, so the returned
				// bits are the link's own, not its target's.
				if (Platform.IsSymlink(path))
					fsInfo = new UnixSymbolicLinkInfo(path);
				else
					fsInfo = new UnixFileInfo(path);
			}

			return (int)fsInfo.Protection;
		}

		public void SetItemFSProtection(string path, bool bDir, int protection)
		{
			FilePermissions unixPermissions = (FilePermissions)protection;

			// Symlinks are left untouched, so the target of a non-directory link keeps its
			// permissions.
			if (!bDir && Platform.IsSymlink(path))
				return;

			UnixFileSystemInfo fsInfo;
			if (bDir)
				fsInfo = new UnixDirectoryInfo(path);
			else
				fsInfo = new UnixFileInfo(path);

			fsInfo.Protection = unixPermissions;
		}

		public DateTime GetSymlinkLastWriteTimeUtc(string path)
		{
			UnixFileSystemInfo fsInfo = new UnixSymbolicLinkInfo(path);

			return UnixFileInfoDate.GetLastWriteTimeUtc(fsInfo);
		}

		public void DeleteSymlink(string path)
		{
			UnixFileSystemInfo fsInfo = new UnixSymbolicLinkInfo(path);

			fsInfo.Delete();
		}

		public bool IsSymlinkOnDisk(string path)
		{
			UnixFileSystemInfo fsInfo = new UnixSymbolicLinkInfo(path);

			return fsInfo.Exists;
		}

		public void MoveSymlinkOnDisk(string oldPath, string newPath)
		{
			UnixSymbolicLinkInfo symlinkNewInfo = new UnixSymbolicLinkInfo(newPath);
			UnixSymbolicLinkInfo symlinkOldInfo = new UnixSymbolicLinkInfo(oldPath);

			// The new link points at the old link's target. The old link is deleted only after
			// that creation succeeds, so a failure leaves it in place.
			symlinkNewInfo.CreateSymbolicLinkTo(
				symlinkOldInfo.ContentsPath);
			symlinkOldInfo.Delete();
		}

		public void UpdateSymlink(string path, string newTarget)
		{
			UnixSymbolicLinkInfo symlinkInfo =
				new UnixSymbolicLinkInfo(path);

			// Removing an existing link first lets it be recreated at the same path with the new
			// target.
			if (symlinkInfo.Exists)
				symlinkInfo.Delete();

			symlinkInfo.CreateSymbolicLinkTo(newTarget);
		}

		public DateTime GetSymlinkLastWriteTime(string path)
		{
			UnixFileSystemInfo fsInfo = new UnixSymbolicLinkInfo(path);

			return UnixFileInfoDate.GetLastWriteTimeUtc(fsInfo);
		}
	}
}
