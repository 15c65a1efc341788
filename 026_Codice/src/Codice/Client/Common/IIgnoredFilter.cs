namespace Codice.Client.Common
{
    public interface IIgnoredFilter
    {
        bool IsIgnored(string fullPath);

        /// <summary>
        /// True when the ignore patterns have exceptions (rules that bring items back) below the
        /// path, so an ignored directory still has to be walked.
        /// </summary>
        bool HasRelevantExceptionsUnderPath(string path);
    }
}
