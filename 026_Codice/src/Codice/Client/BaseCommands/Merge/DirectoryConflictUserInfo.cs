/*
 * Plain data holders for the text shown to a user about a directory conflict, and for one
 * resolution action with its kind.
 */
namespace Codice.Client.BaseCommands.Merge
{
    public class DirectoryConflictUserInfo
    {
        public string ConflictTitle;
        public string ConflictExplanation;
        public string SourceOperation;
        public string DestinationOperation;
    }

    public class DirectoryConflictAction
    {
        public string ActionText;
        public DirectoryConflictResolveActions ActionKind;
    }
}
