/*
 * Picks a node reader for the running platform, checking Windows, then Mac, and otherwise using
 * Linux. The first reader built is kept in a static field, so later calls reuse that instance.
 */
using Codice.Utils;

namespace Codice.Client.Common.FsNodeReaders
{
    public static class DefaultFsNodeReader
    {
        public static FsReader.IFsNodeReader GetDefaultReader()
        {
            if (mDefaultReader == null)
                mDefaultReader = BuildDefaultReader();

            return mDefaultReader;
         }

        static FsReader.IFsNodeReader BuildDefaultReader()
        {
            if (PlatformIdentifier.IsWindows())
                return new WindowsFsNodeReader();

            if (PlatformIdentifier.IsMac())
                return new MacFsNodeReader();

            return new LinuxFsNodeReader();
        }

        static FsReader.IFsNodeReader mDefaultReader;
    }
}
