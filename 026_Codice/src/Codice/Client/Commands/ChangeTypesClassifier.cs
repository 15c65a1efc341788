/*
 * Sorts a ChangeTypes flag set into categories: added, modified, deleted, moved and locally moved.
 * Each test first checks the set against a category mask with ChangeTypesOperator.ContainsAny. A
 * deletion flag then overrides the category, so an item that is both moved and deleted lands only
 * in the deleted category.
 */
namespace Codice.Client.Commands
{
    public class ChangeTypesClassifier
    {
        /// <summary>
        /// Copied also excludes an item from this category; e.g. Changed|Copied is not modified,
        /// but it counts as added because ADDED_CATEGORY_TYPES includes Copied.
        /// </summary>
        public static bool IsInModifiedCategory(ChangeTypes types)
        {
            if (!ChangeTypesOperator.ContainsAny(
                    types, MODIFIED_CATEGORY_TYPES))
                return false;

            if (ChangeTypesOperator.ContainsAny(types, ChangeTypes.Copied))
                return false;

            return !ChangeTypesOperator.ContainsAny(types, DELETED_CATEGORY_TYPES);
        }

        public static bool IsInAddedCategory(ChangeTypes types)
        {
            if (!ChangeTypesOperator.ContainsAny(
                    types, ADDED_CATEGORY_TYPES))
                return false;

            return !ChangeTypesOperator.ContainsAny(types, DELETED_CATEGORY_TYPES);
        }

        /// <summary>
        /// No other flag overrides deletion, so any set holding Deleted or LocallyDeleted is in
        /// this category whatever else it holds.
        /// </summary>
        public static bool IsInDeletedCategory(ChangeTypes types)
        {
            return ChangeTypesOperator.ContainsAny(types, DELETED_CATEGORY_TYPES);
        }

        public static bool IsInMovedCategory(ChangeTypes types)
        {
            if (!ChangeTypesOperator.ContainsAny(
                    types, MOVED_CATEGORY_TYPES))
                return false;

            return !ChangeTypesOperator.ContainsAny(types, DELETED_CATEGORY_TYPES);
        }

        /// <summary>
        /// Only LocallyDeleted cancels a local move here; a plain Deleted flag does not, unlike in
        /// the other category tests.
        /// </summary>
        public static bool IsInLocallyMovedCategory(ChangeTypes types)
        {
            if (!ChangeTypesOperator.ContainsAny(
                    types, ChangeTypes.LocallyMoved))
                return false;

            return !ChangeTypesOperator.ContainsAny(types, ChangeTypes.LocallyDeleted);
        }

        public const ChangeTypes MOVED_TYPES =
            ChangeTypes.LocallyMoved | ChangeTypes.Moved;

        public const ChangeTypes DELETED_TYPES =
            ChangeTypes.Deleted | ChangeTypes.LocallyDeleted;

        public const ChangeTypes MODIFIED_TYPES =
            ChangeTypes.Changed | ChangeTypes.CheckedOut;

        public const ChangeTypes ADDED_TYPES =
            ChangeTypes.Private | ChangeTypes.Added;

        public const ChangeTypes LOCAL_TYPES =
            ChangeTypes.Private | ChangeTypes.LocallyDeleted |
            ChangeTypes.Changed | ChangeTypes.LocallyMoved |
            ChangeTypes.Ignored;

        public const ChangeTypes CONTROLLED_TYPES =
            ChangeTypes.Added | ChangeTypes.Deleted |
            ChangeTypes.CheckedOut | ChangeTypes.Copied |
            ChangeTypes.Replaced | ChangeTypes.Moved;

        /// <summary>
        /// Unlike MODIFIED_TYPES, this category mask also counts Replaced.
        /// </summary>
        public const ChangeTypes MODIFIED_CATEGORY_TYPES =
            ChangeTypes.Changed | ChangeTypes.CheckedOut | ChangeTypes.Replaced;

        /// <summary>
        /// Beyond ADDED_TYPES, this category mask also counts Copied and Ignored items as added.
        /// </summary>
        public const ChangeTypes ADDED_CATEGORY_TYPES =
            ChangeTypes.Private | ChangeTypes.Added | ChangeTypes.Copied | ChangeTypes.Ignored;

        public const ChangeTypes DELETED_CATEGORY_TYPES =
            ChangeTypes.Deleted | ChangeTypes.LocallyDeleted;

        public const ChangeTypes MOVED_CATEGORY_TYPES =
            ChangeTypes.LocallyMoved | ChangeTypes.Moved;
    }
}
