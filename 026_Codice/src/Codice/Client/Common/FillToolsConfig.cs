/*
 * Ensures a client configuration has diff and merge tool entries: catch-all defaults for text and
 * binary files, plus an optional semantic entry for a fixed set of source extensions.
 * ForMergeTools and ForDiffTools add the full default set when the list is null or empty;
 * otherwise they add only the missing catch-all text or binary entries. Every entry is built
 * through GetDiffToolData or GetMergeToolData, which share FillToolData, and is appended by
 * helpers that rebuild the configuration's array. The configuration object is changed in place,
 * and new entries follow any existing ones in call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class FillToolsConfig
    {
        /// <summary>
        /// Fills merge tools on clientConfigData in place. With no merge tools at all,
        /// configureAdditionalTools runs first and the full default set is added. Otherwise the
        /// callback is not invoked and only missing catch-all text or binary entries are appended.
        /// Example: a list holding only a binary '*' entry gets the semantic entry (when
        /// defaultSemanticTool is non-null) and the text '*' entry, but no second binary entry.
        /// </summary>
        public static void ForMergeTools(
            ClientConfigData clientConfigData,
            Action<ClientConfigData> configureAdditionalTools,
            string defaultTextTool,
            string defaultSemanticTool,
            string defaultBinTool)
        {
            if (clientConfigData.MergeTools == null ||
                clientConfigData.MergeTools.Length == 0)
            {
                SetAllMergeTools(clientConfigData, configureAdditionalTools, defaultTextTool, defaultSemanticTool, defaultBinTool);
                return;
            }

            // A text entry limited to specific extensions does not count here; only a '*' entry
            // for the file type satisfies the check.
            if (!ConfigurationHasTool(clientConfigData.MergeTools, EnumRevisionType.enTextFile))
            {
                SetTextMergeTools(clientConfigData, defaultTextTool, defaultSemanticTool);
            }

            if (!ConfigurationHasTool(clientConfigData.MergeTools, EnumRevisionType.enBinaryFile))
            {
                SetBinaryMergeTool(clientConfigData, defaultBinTool);
            }
        }

        /// <summary>
        /// Diff counterpart of ForMergeTools with the same rules: the callback and full defaults
        /// apply only when DiffTools is null or empty, otherwise only missing catch-all text or
        /// binary entries are appended after the existing ones.
        /// </summary>
        public static void ForDiffTools(
            ClientConfigData clientConfigData,
            Action<ClientConfigData> configureAdditionalTools,
            string defaultTextTool,
            string defaultSemanticTool,
            string defaultBinTool)
        {
            if (clientConfigData.DiffTools == null ||
                clientConfigData.DiffTools.Length == 0)
            {
                SetAllDiffTools(clientConfigData, configureAdditionalTools, defaultTextTool, defaultSemanticTool, defaultBinTool);
                return;
            }

            if (!ConfigurationHasTool(clientConfigData.DiffTools, EnumRevisionType.enTextFile))
            {
                SetTextDiffTools(clientConfigData, defaultTextTool, defaultSemanticTool);
            }

            if (!ConfigurationHasTool(clientConfigData.DiffTools, EnumRevisionType.enBinaryFile))
            {
                SetBinaryDiffTool(clientConfigData, defaultBinTool);
            }
        }

        /// <summary>
        /// Appends one diff entry for the given extensions string and file type; existing entries
        /// are kept even when they have the same extensions, so repeated calls add duplicates.
        /// </summary>
        public static void SetDiffTool(
            ClientConfigData clientConfigData,
            string extensions,
            EnumRevisionType fileType,
            params string[] tools)
        {
            DiffToolData diffToolData = GetDiffToolData(
                extensions, fileType, tools);
            AddDiffToolDataToClientConf(clientConfigData, diffToolData);
        }

        public static void SetMergeTool(
            ClientConfigData clientConfigData,
            string extensions,
            EnumRevisionType fileType,
            params string[] tools)
        {
            MergeToolData mergeToolData = GetMergeToolData(
                extensions, fileType, tools);
            AddMergeToolDataToClientConf(clientConfigData, mergeToolData);
        }

        /// <summary>
        /// Builds, without adding it to any configuration, a catch-all binary merge entry holding
        /// the single tool given.
        /// </summary>
        public static MergeToolData GetBinaryMergeToolData(string tool)
        {
            return GetMergeToolData("*", EnumRevisionType.enBinaryFile, tool);
        }

        static DiffToolData GetTextDiffToolData(string tool)
        {
            return GetDiffToolData("*", EnumRevisionType.enTextFile, tool);
        }

        static MergeToolData GetTextMergeToolData(string tool)
        {
            return GetMergeToolData("*", EnumRevisionType.enTextFile, tool);
        }

        static DiffToolData GetBinaryDiffToolData(string tool)
        {
            return GetDiffToolData("*", EnumRevisionType.enBinaryFile, tool);
        }

        /// <summary>
        /// Semantic entries are text-type entries restricted to SEMANTIC_EXTENSIONS instead of '*'.
        /// </summary>
        static MergeToolData GetSemanticMergeToolData(string tool)
        {
            return GetMergeToolData(SEMANTIC_EXTENSIONS, EnumRevisionType.enTextFile, tool);
        }

        static DiffToolData GetSemanticDiffToolData(string tool)
        {
            return GetDiffToolData(SEMANTIC_EXTENSIONS, EnumRevisionType.enTextFile, tool);
        }

        /// <summary>
        /// Runs the caller's callback before adding defaults, so entries it adds come earlier in
        /// DiffTools than the semantic, text and binary defaults.
        /// </summary>
        static void SetAllDiffTools(
            ClientConfigData clientConfigData,
            Action<ClientConfigData> configureAdditionalTools,
            string defaultTextTool,
            string defaultSemanticTool,
            string defaultBinTool)
        {
            if (configureAdditionalTools != null)
                configureAdditionalTools(clientConfigData);
            SetTextDiffTools(clientConfigData, defaultTextTool, defaultSemanticTool);
            SetBinaryDiffTool(clientConfigData, defaultBinTool);
        }

        static void SetAllMergeTools(
            ClientConfigData clientConfigData,
            Action<ClientConfigData> configureAdditionalTools,
            string defaultTextTool,
            string defaultSemanticTool,
            string defaultBinTool)
        {
            if (configureAdditionalTools != null)
                configureAdditionalTools(clientConfigData);
            SetTextMergeTools(clientConfigData, defaultTextTool, defaultSemanticTool);
            SetBinaryMergeTool(clientConfigData, defaultBinTool);
        }

        /// <summary>
        /// Returns true as soon as an entry matches both the file type and the exact extensions
        /// string '*'. Callers reach it only after ruling out a null or empty list.
        /// </summary>
        static bool ConfigurationHasTool(IEnumerable<ToolData> tools, EnumRevisionType type)
        {
            foreach (ToolData tool in tools)
            {
                if (tool.FileType == type &&
                    tool.FileExtensions == "*")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the semantic entry only when semanticTool is non-null, then always adds the
        /// catch-all text entry, so the semantic entry precedes the '*' text entry in the list.
        /// </summary>
        static void SetTextDiffTools(
            ClientConfigData clientConfigData,
            string textTool,
            string semanticTool)
        {
            if (semanticTool != null)
            {
                DiffToolData semanticDiff = GetSemanticDiffToolData(semanticTool);
                AddDiffToolDataToClientConf(clientConfigData, semanticDiff);
            }

            DiffToolData textDiff = GetTextDiffToolData(textTool);
            AddDiffToolDataToClientConf(clientConfigData, textDiff);
        }

        static void SetTextMergeTools(
            ClientConfigData clientConfigData,
            string textTool,
            string semanticTool)
        {
            if (semanticTool != null)
            {
                MergeToolData semanticMerge = GetSemanticMergeToolData(semanticTool);
                AddMergeToolDataToClientConf(clientConfigData, semanticMerge);
            }

            MergeToolData textMerge = GetTextMergeToolData(textTool);
            AddMergeToolDataToClientConf(clientConfigData, textMerge);
        }

        static void SetBinaryDiffTool(ClientConfigData clientConfigData, string tool)
        {
            DiffToolData diffToolData = GetBinaryDiffToolData(tool);
            AddDiffToolDataToClientConf(clientConfigData, diffToolData);
        }

        static void SetBinaryMergeTool(ClientConfigData clientConfigData, string tool)
        {
            MergeToolData mergeToolData = GetBinaryMergeToolData(tool);
            AddMergeToolDataToClientConf(clientConfigData, mergeToolData);
        }

        static DiffToolData GetDiffToolData(
            string extensions,
            EnumRevisionType fileType,
            params string[] tools)
        {
            DiffToolData diffToolData = new DiffToolData();
            FillToolData(diffToolData, extensions, fileType, tools);

            return diffToolData;
        }

        static MergeToolData GetMergeToolData(
            string extensions,
            EnumRevisionType fileType,
            params string[] tools)
        {
            MergeToolData mergeToolData = new MergeToolData();
            FillToolData(mergeToolData, extensions, fileType, tools);

            return mergeToolData;
        }

        /// <summary>
        /// Shared by diff and merge entries through the ToolData base type; the tools array is
        /// assigned as passed.
        /// </summary>
        static void FillToolData(ToolData toolData,
                                 string extensions,
                                 EnumRevisionType fileType,
                                 params string[] tools)
        {
            toolData.FileExtensions = extensions;
            toolData.FileType = fileType;
            toolData.Tools = tools;
        }

        /// <summary>
        /// Copies the current array into a list, appends, and replaces DiffTools with a new array,
        /// treating null as empty. For example, an array of two entries becomes a new array of
        /// three with the added entry last.
        /// </summary>
        static void AddDiffToolDataToClientConf(ClientConfigData clientConfigData, DiffToolData diffToolData)
        {
            List<DiffToolData> diffToolDataList = clientConfigData.DiffTools == null
                ? new List<DiffToolData>()
                : new List<DiffToolData>(clientConfigData.DiffTools);

            diffToolDataList.Add(diffToolData);
            clientConfigData.DiffTools = diffToolDataList.ToArray();
        }

        static void AddMergeToolDataToClientConf(ClientConfigData clientConfigData, MergeToolData mergeToolData)
        {
            List<MergeToolData> mergeToolDataList = clientConfigData.MergeTools == null
                ? new List<MergeToolData>()
                : new List<MergeToolData>(clientConfigData.MergeTools);

            mergeToolDataList.Add(mergeToolData);
            clientConfigData.MergeTools = mergeToolDataList.ToArray();
        }

        /// <summary>
        /// Semicolon-separated extension list used for the semantic diff and merge entries.
        /// </summary>
        const string SEMANTIC_EXTENSIONS = ".cs;.vb;.java";
    }
}
