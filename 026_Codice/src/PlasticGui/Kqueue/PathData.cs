/*
 * Groups a path string, a directory flag and an Fd integer.
 */
namespace PlasticGui.Kqueue
{
    class PathData
    {
        public string Path;
        public bool IsDirectory;
        public int Fd;
    }
}
