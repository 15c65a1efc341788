/*
 * Maps directory conflict kinds to automatic resolutions parsed from a text setting of "key-value"
 * pairs separated by ';'. The constructor parses the text and logs, instead of throwing, any error
 * that stops parsing. GetResolutionType then finds the key for a conflict's kind and returns the
 * stored value cast to MergeContributorType, or None when no entry applies.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Merge;
using Codice.CM.Common.Merge;

using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Merge
{
    public class AutomaticConflictConfigurator
    {
        public AutomaticConflictConfigurator(string entries)
        {
            mConflicts = new Dictionary<string, short>();

            try
            {
                Parse(entries);
            }
            catch (Exception e)
            {
                mLog.ErrorFormat("The conflict entries '{0}' could not been resolved. Error {1}",
                    entries, e.Message);
            }
        }

        /// <summary>
        /// An "all" entry overrides every per-kind entry. A conflict type that GetConflictKey does
        /// not recognise yields None.
        /// </summary>
        public MergeContributorType GetResolutionType(DirectoryConflict conflict)
        {
            short resolutionValue;

            if (mConflicts.TryGetValue(ALL, out resolutionValue))
                return (MergeContributorType)resolutionValue;

            string conflictKey = GetConflictKey(conflict);

            if (conflictKey == null)
                return MergeContributorType.None;

            if (mConflicts.TryGetValue(conflictKey, out resolutionValue))
                return (MergeContributorType)resolutionValue;

            return MergeContributorType.None;
        }

        /// <summary>
        /// The whole text is lowercased before splitting. For example, "EvilTwin-src;ALL-dst"
        /// becomes "eviltwin" mapped to 0 and "all" mapped to 1.
        /// </summary>
        void Parse(string entries)
        {
            if (entries == null || entries == string.Empty)
                return;

            entries = entries.ToLower();

            string[] conflictEntries = entries.Split(';');

            foreach (string entry in conflictEntries)
            {
                ParseEntry(entry);
            }
        }

        /// <summary>
        /// The key is the text before the first '-' and is not trimmed; the value is the second
        /// part, and any further parts are ignored. An entry without '-' (including the empty entry
        /// left by a trailing ';') or a repeated key throws. Parsing then stops, keeping the
        /// entries added before it.
        /// </summary>
        void ParseEntry(string entry)
        {
            string [] keyValue = entry.Split('-');

            string key = keyValue[0];
            string value = keyValue[1];

            mConflicts.Add(key, GetConflictResolution(value));
        }

        /// <summary>
        /// The checks are independent ifs, not else-ifs, so if a conflict matched several types the
        /// last matching check would set the key.
        /// </summary>
        string GetConflictKey(DirectoryConflict conflict)
        {
            string conflictKey = null;

            if (conflict is EvilTwinConflict)
            {
                if (((EvilTwinConflict)conflict).IsMovedEvilTwin)
                    conflictKey = EVILTWIN_MOVED;
                else
                    conflictKey = EVILTWIN;
            }

            if (conflict is ChangeDeleteConflict)
            {
                if (((ChangeDeleteConflict)conflict).IsChangeDelete)
                    conflictKey = CHANGEDELETE;
                else
                    conflictKey = DELETECHANGE;
            }

            if (conflict is MoveDeleteConflict)
            {
                if (((MoveDeleteConflict)conflict).IsMoveDelete)
                    conflictKey = MOVEDELETE;
                else
                    conflictKey = DELETEMOVE;
            }

            if (conflict is LoadedTwiceConflict)
            {
                conflictKey = LOADEDTWICE;
            }

            if (conflict is AddMoveConflict)
            {
                if (((AddMoveConflict)conflict).IsAddMove)
                    conflictKey = ADDMOVE;
                else
                    conflictKey = MOVEADD;
            }

            if (conflict is DivergentMoveConflict)
            {
                conflictKey = DIVERGENTMOVE;
            }

            if (conflict is CycleMoveConflict)
            {
                conflictKey = CYCLEMOVE;
            }

            return conflictKey;
        }

        /// <summary>
        /// "src" maps to 0 and "dst" to 1 after trimming. Any other text maps to 3.
        /// </summary>
        short GetConflictResolution(string resolution)
        {
            resolution = resolution.Trim().ToLower();

            if (resolution == SOURCE)
                return 0;
            if (resolution == DESTINATION)
                return 1;

            return 3;
        }

        const string ALL = "all";
        const string EVILTWIN_MOVED = "movedeviltwin";
        const string EVILTWIN = "eviltwin";
        const string CHANGEDELETE = "changedelete";
        const string DELETECHANGE = "deletechange";
        const string MOVEDELETE = "movedelete";
        const string DELETEMOVE = "deletemove";
        const string LOADEDTWICE = "loadedtwice";
        const string ADDMOVE = "addmove";
        const string MOVEADD = "moveadd";
        const string DIVERGENTMOVE = "divergentmove";
        const string CYCLEMOVE = "cyclemove";
        const string SOURCE = "src";
        const string DESTINATION = "dst";

        /// <summary>
        /// Keys are the lowercased kind names listed above, plus "all".
        /// </summary>
        Dictionary<string, short> mConflicts = new Dictionary<string, short>();

        static readonly ILog mLog = LogManager.GetLogger("Merge");
    }
}
