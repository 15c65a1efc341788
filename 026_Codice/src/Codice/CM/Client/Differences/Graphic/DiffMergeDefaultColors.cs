/*
 * Holds the built-in colors as (alpha, red, green, blue) values, the argument order that
 * ColorConfiguration uses when it rebuilds colors. ColorConfiguration.Create copies the plain
 * fields into each new configuration. The source, base and destination defaults also serve as
 * fallbacks when the config file has no entry. The fields are static and writable, so reassigning
 * one affects every configuration created afterwards.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public static class DiffMergeDefaultColors
    {
        /// <summary>
        /// Alpha 255 is fully opaque; each _DARK field sits beside the plain field it pairs with.
        /// </summary>
        public static ArgbColor DEFAULT_SOURCE_COLOR = new ArgbColor(255, 180, 205, 230);
        public static ArgbColor DEFAULT_SOURCE_COLOR_DARK = new ArgbColor(255, 91, 106, 135);

        public static ArgbColor DEFAULT_BASE_COLOR = new ArgbColor(255, 255, 225, 148);
        public static ArgbColor DEFAULT_BASE_COLOR_DARK = new ArgbColor(255, 144, 101, 74);

        public static ArgbColor DEFAULT_DESTINATION_COLOR = new ArgbColor(255, 195, 250, 145);
        public static ArgbColor DEFAULT_DESTINATION_COLOR_DARK = new ArgbColor(255, 66, 114, 76);

        /// <summary>
        /// The conflict and merge-conflict colors use alpha 230 and are slightly translucent, while
        /// CURRENT_CONFLICT_BORDER_COLOR_DARK is opaque.
        /// </summary>
        public static ArgbColor CURRENT_CONFLICT_COLOR = new ArgbColor(230, 210, 190, 200);
        public static ArgbColor CURRENT_CONFLICT_BORDER_COLOR = new ArgbColor(230, 120, 120, 120);
        public static ArgbColor CURRENT_CONFLICT_BORDER_COLOR_DARK = new ArgbColor(255, 61, 119, 194);

        public static ArgbColor CURRENT_AUTOMATIC_CONFLICT_COLOR = new ArgbColor(255, 211, 211, 211);

        /// <summary>
        /// DIFFLINES_MOVE_COLOR uses alpha 100, so it is far more translucent than DIFFLINES_COLOR
        /// at 240.
        /// </summary>
        public static ArgbColor DIFFLINES_COLOR = new ArgbColor(240, 128, 128, 128);
        public static ArgbColor DIFFLINES_COLOR_DARK = new ArgbColor(255, 66, 66, 66);
        public static ArgbColor DIFFLINES_MOVE_COLOR = new ArgbColor(100, 171, 134, 206);

        public static ArgbColor COLLAPSED_DIFF_COLOR = new ArgbColor(255, 224, 224, 224);
        public static ArgbColor COLLAPSED_DIFF_COLOR_DARK = new ArgbColor(255, 63, 63, 63);

        public static ArgbColor ADDED_COLOR = new ArgbColor(255, 0, 181, 136);
        public static ArgbColor CHANGED_COLOR = new ArgbColor(255, 6, 150, 185);
        public static ArgbColor DELETED_COLOR = new ArgbColor(255, 228, 70, 2);
        public static ArgbColor MOVED_COLOR = new ArgbColor(255, 154, 107, 252);
        public static ArgbColor MULTIFILE_MOVED_COLOR = new ArgbColor(255, 210, 92, 175);

        public static ArgbColor MERGE_AUTOMATIC_CONFLICT_COLOR = new ArgbColor(230, 150, 150, 150);
        public static ArgbColor MERGE_MANUAL_CONFLICT_COLOR = new ArgbColor(230, 200, 100, 100);
        public static ArgbColor MERGE_MANUAL_SOLVED_CONFLICT_COLOR = new ArgbColor(230, 136, 207, 165);
        public static ArgbColor MERGE_MANUAL_SOLVED_CONFLICT_COLOR_DARK = new ArgbColor(255, 70, 140, 97);

        /// <summary>
        /// All channels are zero, alpha included, so anything painted with this color is fully
        /// transparent.
        /// </summary>
        public static ArgbColor EMPTY_COLOR = new ArgbColor(0, 0, 0, 0);
        public static ArgbColor RESOLVED_COLOR = new ArgbColor(255, 0, 222, 0);
        public static ArgbColor UNSELECTED_LINE_COLOR = new ArgbColor(230, 225, 225, 225);
        public static ArgbColor UNRESOLVED_COLOR = new ArgbColor(255, 222, 0, 0);

        public static ArgbColor UNSPECIFIED_ICONTYPE_COLOR = new ArgbColor(255, 255, 0, 0);

        /// <summary>
        /// Same RGB as MULTIFILE_MOVED_COLOR, with alpha lowered to 100.
        /// </summary>
        public static ArgbColor TRANSPARENT_MULTIFILE_MOVED_COLOR = new ArgbColor(100, 210, 92, 175);
    }
}
