/*
 * Turns parsed merge command-line arguments into a MergeUserOptions object. GetOptions lists the
 * switch names the merge command knows, and Read looks each one up through the
 * CommandLineArguments indexer, where a non-null value means the switch was given. Read returns
 * null when switches contradict each other, such as two aliases for the ancestor or destination,
 * keep-source with keep-destination, or --forced outside a cherry-pick or interval merge, so
 * callers must treat null as invalid input. ParseMergeStrategy and the two interactive-resolution
 * helpers supply derived fields along the way.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class MergeUserOptionsCla
    {
        /// <summary>
        /// Each alias spelling is its own entry, such as --keepsource, -ks and --ks, and Read
        /// combines them into one flag.
        /// </summary>
        internal static List<string> GetOptions()
        {
            return new List<string>(new string[] {
                "--merge",
                "--mergetype",
                "--cherrypicking",
                "--forced",
                "--ancestor",
                "--interval-origin",
                "--strategy",
                "--subtractive",
                "--keepsource",
                "-ks",
                "--ks",
                "--keepdestination",
                "-kd",
                "--kd",
                "--nototal",                // No total merge mode
                "--noprintoperations",
                "--mergeresultfile",
                "--solvedconflictsfile",
                "--nointeractiveresolution",
                "--nointeractivefileresolution",
                "--nointeractivedirectoryresolution",
                "--silent",
                "--resolveconflict",
                "--conflict",
                "--resolutionoption",
                "--resolutioninfo",
                "--printcontributors",
                "--complete",
                "--automaticresolution",
                "--destination",
                "--to",
                "--skippromotedcheck",
                "--mount",
                "--shelve",
                "--no-dst-changes",
                "--server-xlink-merge",
                "--xml",
                "--encoding",
            });
        }

        /// <summary>
        /// Works in three stages: plain flags and values first, then checks that return null on
        /// conflicting input, then derived defaults. Later checks read fields set earlier, such as
        /// strategy and ancestor, so moving an assignment below a check that reads it would change
        /// the result.
        /// </summary>
        internal static MergeUserOptions Read(
            CommandLineArguments cla, XmlOutputConfig xmlConfig)
        {
            MergeUserOptions options = new MergeUserOptions();

            options.xmlConfig = xmlConfig;

            options.bDoMerge = cla["--merge"] != null;

            options.bPrintOps = (cla["--noprintoperations"] == null);

            options.bKeepSource =
               (cla["--keepsource"] != null) ||
               (cla["-ks"] != null) ||
               (cla["--ks"] != null);

            options.bKeepDestination =
               (cla["--keepdestination"] != null) ||
               (cla["-kd"] != null) ||
               (cla["--kd"] != null);

            options.bNoTotalMode = (cla["--nototal"] != null);

            // A non-null xmlConfig turns on silent mode even when --silent is absent.
            options.bSilent = cla["--silent"] != null || options.xmlConfig != null;

            options.bSubtractive =
               (cla["--subtractive"] != null);

            // Subtractive merges are always treated as cherry-picks, so --subtractive alone sets
            // both flags.
            options.bCherryPicking = options.bSubtractive || cla["--cherrypicking"] != null;

            options.bForced = cla["--forced"] != null;

            options.bSkipPromotedCheck = cla["--skippromotedcheck"] != null;

            // --ancestor and --interval-origin are aliases: giving both is rejected with null, and
            // otherwise ancestor takes whichever is present, or null if neither is.
            if (cla["--ancestor"] != null && cla["--interval-origin"] != null)
                return null;
            else
            {
                if (cla["--ancestor"] != null)
                    options.ancestor = cla["--ancestor"];
                else
                    options.ancestor = cla["--interval-origin"];
            }


            // --destination and --to are aliases and follow the same rule as the ancestor pair
            // above.
            if (cla["--destination"] != null && cla["--to"] != null)
                return null;
            else
            {
                if (cla["--destination"] != null)
                    options.destination = cla["--destination"];
                else
                    options.destination = cla["--to"];
            }


            options.bCreateShelve = cla["--shelve"] != null;

            // A shelve needs a destination, so --shelve with no destination value, or an empty
            // one, returns null.
            if (options.bCreateShelve && string.IsNullOrEmpty(options.destination))
                return null;

            options.bServerXlinkResolution = cla["--server-xlink-merge"] != null;
            options.bEnsureNoDstChanges = cla["--no-dst-changes"] != null;

            options.mergeResolutionType = cla["--mergetype"];

            // Default contributor, replaced further down by KeepSource or KeepDestination when one
            // of those flags is set.
            options.contributor = MergeContributorType.MergeContributors;
            options.strategy = ParseMergeStrategy(cla["--strategy"]);

            options.mergeResultFile = cla["--mergeresultfile"];
            options.solvedConflictsFile = cla["--solvedconflictsfile"];

            options.bInteractiveFileConflictsResolutionDisabled = IsInteractiveFileConflictsResolutionDisabled(cla);
            options.bIsInteractiveDirectoryConflictsResolutionDisabled = IsInteractiveDirectoryConflictsResolutionDisabled(cla);

            options.bResolveConflictForPlugin = (cla["--resolveconflict"] != null);
            options.ConflictToResolve = cla["--conflict"];
            options.ResolutionOption = cla["--resolutionoption"];
            options.ResolutionInfo = cla["--resolutioninfo"];

            options.bPrintContributors = (cla["--printcontributors"] != null);

            options.bSetCurrentMergeAsCompleted = (cla["--complete"] != null);

            options.AutomaticConflictResolution = cla["--automaticresolution"];

            options.MountCmPath = cla["--mount"];

            // --complete must stand alone: if cla.GetOptions() reports more than one option
            // alongside it, the arguments are rejected.
            if (options.bSetCurrentMergeAsCompleted &&
                cla.GetOptions().Count > 1)
                return null;

            if (options.bKeepSource && options.bKeepDestination)
                return null;

            if (options.bKeepSource)
            {
                options.contributor = MergeContributorType.KeepSource;
            }
            else if (options.bKeepDestination)
            {
                options.contributor = MergeContributorType.KeepDestination;
            }

            // An absent or empty --mergetype falls back to "forced".
            if (options.mergeResolutionType == null
                    || options.mergeResolutionType == string.Empty)
            {
                options.mergeResolutionType = "forced";
            }

            // A merge counts as revert-style when it cherry-picks, subtracts, or names an ancestor
            // with a non-manual strategy, and --forced is only allowed then. Example: --forced
            // with --ancestor and --strategy=manual gives bIsRevert false, so Read returns null.
            bool bIsRevert = options.bCherryPicking || options.bSubtractive ||
                (options.ancestor != null && options.strategy != MergeStrategy.Manual);

            if (options.bForced && !bIsRevert)
            {
                return null;
            }

            // A manual strategy with an empty ancestor value is rejected, while a null ancestor
            // (neither alias given) passes this check.
            if (options.ancestor == string.Empty &&
                options.strategy == MergeStrategy.Manual)
            {
                return null;
            }

            // An ancestor with the recursive or weight strategy makes the merge an interval
            // cherry-pick. With the manual strategy the ancestor is kept without setting these
            // flags.
            if (options.ancestor != null &&
                options.strategy != MergeStrategy.Manual)
            {
                options.bCherryPicking = true;
                options.bInterval = true;
            }

            return options;
        }

        /// <summary>
        /// Both helpers treat --xml and the general --nointeractiveresolution the same way, and
        /// each also honours its own file- or directory-specific switch.
        /// </summary>
        static bool IsInteractiveFileConflictsResolutionDisabled(CommandLineArguments cla)
        {
            return cla["--nointeractivefileresolution"] != null ||
                cla["--nointeractiveresolution"] != null ||
                cla["--xml"] != null;
        }

        static bool IsInteractiveDirectoryConflictsResolutionDisabled(CommandLineArguments cla)
        {
            return cla["--nointeractivedirectoryresolution"] != null ||
                cla["--nointeractiveresolution"] != null ||
                cla["--xml"] != null;
        }

        /// <summary>
        /// Null, empty or unrecognized values give Recursive. Matching trims whitespace and ignores
        /// case, so " weight " gives Weight.
        /// </summary>
        static MergeStrategy ParseMergeStrategy(string strategyArg) 
        {
            if (strategyArg == null || strategyArg == string.Empty) return MergeStrategy.Recursive;

            strategyArg = strategyArg.Trim();

            if (strategyArg.Equals("MANUAL", StringComparison.InvariantCultureIgnoreCase)) return MergeStrategy.Manual;
            if (strategyArg.Equals("WEIGHT",  StringComparison.InvariantCultureIgnoreCase)) return MergeStrategy.Weight;

            return MergeStrategy.Recursive;
        }
    }
}
