using System;
using System.IO;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Tells how the data of a file is compressed for upload, from the user's compression.conf
    /// ("none" or "zip" followed by a path rule on each line); files no rule matches are zipped.
    /// </summary>
    public class CompressionFilter
    {
        public static CompressionFilter BuildFromUserConfiguration()
        {
            PathValueMatcher matcher = new PathValueMatcher(new PathValueSpaceLineParser());

            string configFile = WorkspaceFilter.GetInstallConfigurationFile(COMPRESSION_FILE_NAME);

            if (File.Exists(configFile))
                matcher.LoadPatternsFile(configFile);

            return new CompressionFilter(matcher);
        }

        CompressionFilter(PathValueMatcher matcher)
        {
            mMatcher = matcher;
        }

        public EnumCompressionType MatchedCompression(string path)
        {
            string value = mMatcher.MatchedValue(
                path, Path.GetFileName(path), Path.GetExtension(path));

            if (string.Equals(value, "none", StringComparison.OrdinalIgnoreCase))
                return EnumCompressionType.None;

            return EnumCompressionType.ZLib;
        }

        const string COMPRESSION_FILE_NAME = "compression.conf";

        readonly PathValueMatcher mMatcher;
    }
}
