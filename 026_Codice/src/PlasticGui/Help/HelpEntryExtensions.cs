/*
 * Classifies help entries: returns true for exactly eight HelpEntry values, four Plastic and four
 * Gluon frustration entries for pending changes, query views and filters. Every other value
 * returns false.
 */
namespace PlasticGui.Help
{
    public static class HelpEntryExtensions
    {
        public static bool IsFrustration(this HelpEntry entry)
        {
            switch (entry)
            {
                case HelpEntry.PlasticPendingChangesFrustrationFilter:
                case HelpEntry.PlasticPendingChangesFrustrationRefreshNoFilter:
                case HelpEntry.PlasticQueryViewsFrustrationCustomQuery:
                case HelpEntry.PlasticFrustrationFilterEnabled:

                case HelpEntry.GluonPendingChangesFrustrationFilter:
                case HelpEntry.GluonPendingChangesFrustrationRefreshNoFilter:
                case HelpEntry.GluonFrustrationFilterEnabled:
                case HelpEntry.GluonQueryViewsFrustrationCustomQuery:
                    return true;
            }

            return false;
        }
    }
}
