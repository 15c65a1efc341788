/*
 * Holds the settings for an add operation: nine boolean flags, all false unless set, and the path
 * of a file-types file.
 */
namespace Codice.Client.Commands
{
    public class AddOptions
    {
        public bool CheckoutParent;
        public bool Recurse;
        public bool NeedCheckPlatformPath;
        public bool AddPrivateParents;
        public string FileTypesFile;
        public bool SkipUnderModifiableXlinkCheck = false;
        public bool IgnoreFailed;
        public bool SkipFileTypeContentCheck;
        public bool SearchForPrivatePaths;
        public bool SkipIgnored;
    }
}
