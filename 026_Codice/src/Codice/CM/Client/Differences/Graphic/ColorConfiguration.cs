/*
 * Holds the shared set of colors used to paint diff and merge views, and derives translucent
 * variants from them. The static constructor builds the shared instance from mergetoolcolors.conf,
 * and Value lets callers read it or swap in another instance. Create fills every fixed color from
 * DiffMergeDefaultColors and then lets ColorConfigurationStorer override only the source, base and
 * destination colors. The static Get*Color helpers keep a color's RGB and replace its alpha.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public class ColorConfiguration
    {
        static ColorConfiguration()
        {
            // Runs once before the first static member access, so the shared instance already
            // exists when Value is first read.
            mValue = Create("mergetoolcolors.conf");
        }

        public static ColorConfiguration Value
        {
            get { return mValue; }
            // Replacing the instance affects every later reader of Value, such as
            // DiffsForMovedCalculator; references already taken keep pointing at the old object.
            set { mValue = value; }
        }

        public static ColorConfiguration Create(string configFile)
        {
            ColorConfiguration result = new ColorConfiguration();

            // The Default* fields must be set before LoadConfiguration runs, because it passes
            // them as fallbacks for when the config file has no stored entry.
            result.DefaultSourceColor = DiffMergeDefaultColors.DEFAULT_SOURCE_COLOR;
            result.DefaultBaseColor = DiffMergeDefaultColors.DEFAULT_BASE_COLOR;
            result.DefatultDestinationColor = DiffMergeDefaultColors.DEFAULT_DESTINATION_COLOR;

            result.CurrentConflictColor = DiffMergeDefaultColors.CURRENT_CONFLICT_COLOR;
            result.CurrentConflictBorderColor = DiffMergeDefaultColors.CURRENT_CONFLICT_BORDER_COLOR;
            result.CurrentAutomaticConflictColor = DiffMergeDefaultColors.CURRENT_AUTOMATIC_CONFLICT_COLOR;

            result.DiffLinesColor = DiffMergeDefaultColors.DIFFLINES_COLOR;
            result.DiffLinesMoveColor = DiffMergeDefaultColors.DIFFLINES_MOVE_COLOR;
            result.CollapsedDiffColor = DiffMergeDefaultColors.COLLAPSED_DIFF_COLOR;

            result.AddedColor = DiffMergeDefaultColors.ADDED_COLOR;
            result.ChangedColor = DiffMergeDefaultColors.CHANGED_COLOR;
            result.DeletedColor = DiffMergeDefaultColors.DELETED_COLOR;
            result.MovedColor = DiffMergeDefaultColors.MOVED_COLOR;
            result.MultifileMovedColor = DiffMergeDefaultColors.MULTIFILE_MOVED_COLOR;

            result.MergeAutomaticConflictColor = DiffMergeDefaultColors.MERGE_AUTOMATIC_CONFLICT_COLOR;
            result.MergeManualConflictColor = DiffMergeDefaultColors.MERGE_MANUAL_CONFLICT_COLOR;
            result.MergeManualSolvedConflictColor = DiffMergeDefaultColors.MERGE_MANUAL_SOLVED_CONFLICT_COLOR;

            result.EmptyColor = DiffMergeDefaultColors.EMPTY_COLOR;
            result.ResolvedColor = DiffMergeDefaultColors.RESOLVED_COLOR;
            result.UnselectedLineColor = DiffMergeDefaultColors.UNSELECTED_LINE_COLOR;
            result.UnresolvedColor = DiffMergeDefaultColors.UNRESOLVED_COLOR;

            result.TransparentMultifileMovedColor = DiffMergeDefaultColors.TRANSPARENT_MULTIFILE_MOVED_COLOR;

            result.UnspecifiedIconTypeColor = DiffMergeDefaultColors.UNSPECIFIED_ICONTYPE_COLOR;

            // Only SourceColor, BaseColor and DestinationColor come from the config file; every
            // other field keeps its built-in default.
            LoadConfiguration(result, configFile);

            return result;
        }

        /// <summary>
        /// Can be called again on an existing instance to reload the three file-backed colors; no
        /// other field is touched.
        /// </summary>
        public static void LoadConfiguration(ColorConfiguration configuration, string configFile)
        {
            configuration.SourceColor =
                ColorConfigurationStorer.GetSourceColor(configFile, configuration.DefaultSourceColor);
            configuration.BaseColor =
                ColorConfigurationStorer.GetBaseColor(configFile, configuration.DefaultBaseColor);
            configuration.DestinationColor =
                ColorConfigurationStorer.GetDestinationColor(configFile, configuration.DefatultDestinationColor);
        }

        /// <summary>
        /// Averages each RGB channel of the source and destination colors with integer division and
        /// uses alpha 150; with the built-in defaults (180,205,230) and (195,250,145) this gives
        /// (187,227,187).
        /// </summary>
        public ArgbColor GetCombinedColor()
        {
            ArgbColor left = SourceColor;
            ArgbColor right = DestinationColor;

            return new ArgbColor(150, (left.R + right.R) / 2, (left.G + right.G) / 2, (left.B + right.B) / 2);
        }

        /// <summary>
        /// A merge splitter takes the color of the left region beside it; any other splitter uses
        /// DiffLinesColor.
        /// </summary>
        public ArgbColor GetSplitterFillColor(ColorTextRegion leftRegion, bool isMergeSplitter)
        {
            if (isMergeSplitter)
                return leftRegion.Color;
            else
                return DiffLinesColor;
        }

        /// <summary>
        /// GetDiffColor and the three helpers after GetInsideDiffColor keep R, G and B unchanged
        /// and set only alpha: 90 here, 70 for deletes, 50 for moves and 100 for unselected lines.
        /// </summary>
        public static ArgbColor GetDiffColor(ArgbColor color)
        {
            return new ArgbColor(90, color.R, color.G, color.B);
        }

        /// <summary>
        /// Darkens each channel by 20, clamped at 0, and uses alpha 165, more opaque than
        /// GetDiffColor's 90; for example (10,100,200) becomes (0,80,180).
        /// </summary>
        public static ArgbColor GetInsideDiffColor(ArgbColor color)
        {
            return new ArgbColor(165, System.Math.Max(color.R - 20, 0),
                System.Math.Max(color.G - 20, 0) , System.Math.Max(color.B - 20, 0));
        }

        public static ArgbColor GetDeleteDiffColor(ArgbColor color)
        {
            return new ArgbColor(70, color.R, color.G, color.B);
        }

        public static ArgbColor GetMoveColor(ArgbColor color)
        {
            return new ArgbColor(50, color.R, color.G, color.B);
        }

        public static ArgbColor GetUnselectedColor(ArgbColor color)
        {
            return new ArgbColor(100, color.R, color.G, color.B);
        }

        /// <summary>
        /// These are the fallbacks handed to the storer; reassigning them after Create leaves
        /// SourceColor, BaseColor and DestinationColor as they are until LoadConfiguration is
        /// called again.
        /// </summary>
        public ArgbColor DefaultSourceColor;
        public ArgbColor DefaultBaseColor;
        public ArgbColor DefatultDestinationColor;

        /// <summary>
        /// These are the effective colors: the stored entry from the config file when one is
        /// present, otherwise the matching default above.
        /// </summary>
        public ArgbColor SourceColor;
        public ArgbColor BaseColor;
        public ArgbColor DestinationColor;

        public ArgbColor CurrentConflictColor;
        public ArgbColor CurrentConflictBorderColor;
        public ArgbColor CurrentAutomaticConflictColor;

        public ArgbColor DiffLinesColor;
        public ArgbColor DiffLinesMoveColor;
        public ArgbColor CollapsedDiffColor;

        public ArgbColor AddedColor;
        public ArgbColor ChangedColor;
        public ArgbColor DeletedColor;
        public ArgbColor MovedColor;
        public ArgbColor MultifileMovedColor;

        public ArgbColor MergeAutomaticConflictColor;
        public ArgbColor MergeManualConflictColor;
        public ArgbColor MergeManualSolvedConflictColor;

        public ArgbColor EmptyColor;
        public ArgbColor ResolvedColor;
        public ArgbColor UnselectedLineColor;
        public ArgbColor UnresolvedColor;

        public ArgbColor TransparentMultifileMovedColor;

        public ArgbColor UnspecifiedIconTypeColor;

        static ColorConfiguration mValue;
    }
}
