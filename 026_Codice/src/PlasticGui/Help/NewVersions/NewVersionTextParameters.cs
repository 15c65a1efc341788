/*
 * Fills a text-parameter dictionary with the fields of a NewVersionResponse, formatting the
 * version count, release date and release notes for display.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PlasticGui.Help.NewVersions
{
    internal static class NewVersionTextParameters
    {
        /// <summary>
        /// Uses Dictionary.Add, so the dictionary must not already hold any of the six keys, or an
        /// ArgumentException is thrown.
        /// </summary>
        internal static void AddTextParameters(
            Dictionary<string, string> textParameters,
            NewVersionResponse newVersion)
        {
            textParameters.Add("version", newVersion.Version);
            textParameters.Add("versionsBehind", GetVersionsBehindString(newVersion.VersionsBehind));
            textParameters.Add("releaseDate", FormatDateTime(newVersion.ReleaseDate));
            textParameters.Add("releaseNotesLink", newVersion.ReleaseNotesLink);
            textParameters.Add("downloadLink", newVersion.DownloadLink);
            textParameters.Add("releaseNotes", GetReleaseNotes(
                newVersion.NewFeatures,
                newVersion.FixedBugs,
                newVersion.AlphaNewFeatures,
                newVersion.AlphaFixedBugs));
        }

        /// <summary>
        /// Exactly one gives the singular text; any other count, including zero, uses the plural
        /// text with the number filled in.
        /// </summary>
        static string GetVersionsBehindString(int versionsBehind)
        {
            if (versionsBehind == 1)
                return PlasticLocalization.GetString(PlasticLocalization.Name.OneVersionBehind);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.TwoOrMoreVersionsBehind, versionsBehind);
        }

        /// <summary>
        /// The four note types are appended in the order New, Bug, Alpha New, Alpha Bug.
        /// </summary>
        static string GetReleaseNotes(
            List<string> newFeatures,
            List<string> fixedBugs,
            List<string> alphaNewFeatures,
            List<string> alphaFixedBugs)
        {
            StringBuilder releaseNotesBuilder = new StringBuilder();
            AppendReleaseNotesByType(releaseNotesBuilder, "New", newFeatures);
            AppendReleaseNotesByType(releaseNotesBuilder, "Bug", fixedBugs);
            AppendReleaseNotesByType(releaseNotesBuilder, "Alpha New", alphaNewFeatures);
            AppendReleaseNotesByType(releaseNotesBuilder, "Alpha Bug", alphaFixedBugs);

            return releaseNotesBuilder.ToString();
        }

        /// <summary>
        /// Each note gets its own bold header line, so two new features A and B produce
        /// "[bold]New[/bold]", "A", "[bold]New[/bold]", "B". A null list adds nothing.
        /// </summary>
        static void AppendReleaseNotesByType(
            StringBuilder builder,
            string typeText,
            List<string> releaseNotes)
        {
            if (releaseNotes == null)
                return;

            foreach (string releaseNote in releaseNotes)
            {
                builder.AppendLine(string.Format("[bold]{0}[/bold]", typeText));
                builder.AppendLine(releaseNote);
            }
        }

        /// <summary>
        /// Formats the day without a leading zero, the abbreviated month name and a four-digit
        /// year, using the current culture.
        /// </summary>
        static string FormatDateTime(DateTime dateTime)
        {
            return dateTime.ToString("d MMM yyyy");
        }
    }
}
