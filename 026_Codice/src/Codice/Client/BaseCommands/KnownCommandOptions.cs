/*
 * Gathers the option names that commands accept, grouped by command or feature in nested static
 * classes. Each Add appends its group to a list the caller supplies, so a command builds its full
 * accepted set by calling several Adds in turn. ApplyLocalChanges also pulls in the MovedMatching
 * group. The Read and Is...Set helpers look options up in the parsed CommandLineArguments, whose
 * indexer gives null for an option that was not given. Nothing removes duplicates: "--encoding" is
 * in both Update and MergeEncoding, so a list built from both holds it twice.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    public static class KnownCommandOptions
    {
        public static class Common
        {
            /// <summary>
            /// Options shared across commands: workspace and server selection, config files,
            /// comments, logging, encryption, working mode, credentials and the bare "-" argument.
            /// </summary>
            public static void Add(List<string> options)
            {
                AddOptions(options,
                    "-wks", "--server", "-path", "-", "-c", "-m",
                    "-clientconf", "--clientconf", "--tokensconf", "--cloudregionsconf",
                    "-cacheserver", "--cacheserver",
                    "-commentsfile", "--commentsfile",
                    "--nolog", "--stderr",
                    "--encryptmethod", "--encryptpassword", "--encryptserver",
                    "--workingmode",
                    "--username", "--password", "--token");
            }
        }

        /// <summary>
        /// Line and field separators, plus the switch that turns the output into text meant to be
        /// parsed by programs.
        /// </summary>
        public static class MachineReadable
        {
            public const string StartLineSeparatorOption = "--startlineseparator";
            public const string EndLineSeparatorOption = "--endlineseparator";
            public const string FieldSeparatorOption = "--fieldseparator";

            public const string MachineReadableOption = "--machinereadable";

            public static void Add(List<string> options)
            {
                AddOptions(options,
                    StartLineSeparatorOption,
                    EndLineSeparatorOption,
                    FieldSeparatorOption,
                    MachineReadableOption);
            }
        }

        public static class SkipInterative
        {
            public const string IgnoreChangesOption = "--ignorechanges";
            public const string NoInputOption = "--noinput";

            public static void Add(List<string> options)
            {
                AddOptions(options,
                    IgnoreChangesOption,
                    NoInputOption);
            }

            /// <summary>
            /// True whenever --ignorechanges is present; its value is never inspected, and
            /// IsIgnoreQuestionsSet treats --noinput the same way.
            /// </summary>
            public static bool IsIgnorePendingChangesWarningSet(CommandLineArguments cla)
            {
                return cla[IgnoreChangesOption] != null;
            }

            public static bool IsIgnoreQuestionsSet(CommandLineArguments cla)
            {
                return cla[NoInputOption] != null;
            }
        }

        public static class MergeEncoding
        {
            public const string EncodingOption = "--encoding";
            public const string ResultEncoding = "--resultencoding";

            public static void Add(List<string> options)
            {
                AddOptions(options,
                    EncodingOption,
                    ResultEncoding);
            }

            internal static void Read(
                MergeResolutionOptions options, CommandLineArguments cla)
            {
                // Absent options become empty strings instead of null, so the resolution options
                // never hold null for either encoding.
                options.DefaultEncoding = cla[EncodingOption] ?? string.Empty;
                options.ResultEncoding = cla[ResultEncoding] ?? string.Empty;
            }
        }

        public static class MergeComparison
        {
            internal const string ComparisonMethodOption = "--comparisonmethod";

            public static void Add(List<string> options)
            {
                AddOptions(options, ComparisonMethodOption);
            }

            internal static string Read(CommandLineArguments cla)
            {
                // Returns an empty string when --comparisonmethod is absent.
                return cla[ComparisonMethodOption] ?? string.Empty;
            }
        }

        public static class Update
        {
            public static void Add(List<string> options)
            {
                AddOptions(options,
                    "--forced", "--verbose", "--forcedetailedprogress", "--silent",
                    "--format", "--stats", "--recursewk",
                    "--override", "--changeset", "--cloaked", "--fast",
                    "--dontmerge",
                    "--errorformat", "--last", "--xml", "--encoding",
                    "--skipchangedcheck");
            }
        }

        public static class ApplyLocalChanges
        {
            public static void Add(List<string> options)
            {
                AddOptions(options, "--all", "-a", "--dependencies");
                // Applying local changes also accepts the moved-item matching options.
                MovedMatching.Add(options);
            }
        }

        public static class MovedMatching
        {
            public static void Add(List<string> options)
            {
                AddOptions(options,
                    "--percentofsimilarity", "-p", "--txtsameext", "--binanyext");
            }
        }

        /// <summary>
        /// Appends in the given order and keeps duplicates; the caller's list is changed in place.
        /// </summary>
        static void AddOptions(List<string> options, params string[] newOptions)
        {
            options.AddRange(newOptions);
        }
    }
}
