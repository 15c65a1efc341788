/*
 * Builds a configuration from a stored one, creates the extension for a configuration, and returns
 * the tracker's name.
 */
namespace Codice.Client.IssueTracker
{
    public interface IPlasticIssueTrackerExtensionFactory
    {
        IssueTrackerConfiguration GetConfiguration(
            IssueTrackerConfiguration storedConfiguration);

        IPlasticIssueTrackerExtension GetIssueTrackerExtension(
            IssueTrackerConfiguration configuration);

        string GetIssueTrackerName();
    }
}
