using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.ApplyMergeOperations
{
    /// <summary>
    /// Applies merge moves and deletes to both the workspace tree and the disk.
    /// </summary>
    internal class MergeMoveAndDelete
    {
        internal void Move(string src, string dst)
        {
            // Moving 'onDisk' from server always work, because you're allowed to replace any 
            // item with a moved item. That's why we pass the 'silent' flag. 
            new BaseCommandsImpl().Move(src, dst, 
                MoveModifiers.Silent | MoveModifiers.MoveOnDisk | 
                MoveModifiers.SkipCloakedCheck);
        }

        internal void Delete(RevisionInfo revInfo, string path, bool bPreserveChanges)
        {
            // CheckOutParent is always added, so each delete also checks out the containing
            // directory.
            DeleteModifiers modifiers = GetDeleteModifiers(revInfo, bPreserveChanges) |
                DeleteModifiers.CheckOutParent;
            new BaseCommandsImpl().Delete(path, modifiers);
        }

        /// <summary>
        /// SkipCloakedCheck is always set; PreserveChanged only when asked, and DeleteOnDisk only
        /// when there is no revision info or the item id is positive.
        /// </summary>
        static DeleteModifiers GetDeleteModifiers(RevisionInfo revInfo, bool bPreserveChanges)
        {
            DeleteModifiers modifiers = DeleteModifiers.SkipCloakedCheck;

            if (bPreserveChanges)
                modifiers |= DeleteModifiers.PreserveChanged;

            // Item is dynamically created by a tool (ie. Visual Studio) and only exists on disk.
            if (revInfo == null || revInfo.ItemId > 0)
                modifiers |= DeleteModifiers.DeleteOnDisk;

            return modifiers;
        }
    }
}
