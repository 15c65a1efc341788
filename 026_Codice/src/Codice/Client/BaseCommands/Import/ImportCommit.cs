/*
 * Extends the commit model for import. A content change also carries its blob mark and whether its
 * data must be uploaded, which defaults to true. A copy change records source and destination
 * paths and prints as C.
 */
namespace Codice.Client.BaseCommands.Import
{
    internal class ImportCommit : Commit
    {
        public class ModifiedContent : Commit.ModifiedContent
        {
            public int Blob;
            public bool UploadData = true;
        }

        public class Copied : Change
        {
            public string SrcPath;
            public string DstPath;

            public override string ToString()
            {
                return string.Format("C \"{0}\" \"{1}\"", SrcPath, DstPath);
            }
        }
    }
}
