/*
 * Reads and saves per-feature "notification dismissed" flags as booleans in the viewnotifications
 * section of the config file given by path. Reads pass false as the default for the key. Saves set
 * the value and then write the whole file at once. The code review and smart locks flags follow
 * the same pattern and differ only in their key.
 */
using Codice.Utils;

namespace PlasticGui
{
    public static class NotificationSettings
    {
        public static class CodeReview
        {
            public static bool IsUnityDashboardNotificationDismissed(string configFile)
            {
                ConfigurationSection configurationSection =
                    ConfigurationManager.GetSection(
                        configFile, VIEW_NOTIFICATIONS);

                // Reports false until SaveIsUnityDashboardNotificationDismissed has stored a value
                // under this key.
                return configurationSection.GetBool(IS_UNITY_DASHBOARD_NOTIFICATION_DISMISSED, false);
            }

            public static void SaveIsUnityDashboardNotificationDismissed(
                string configFile, bool value)
            {
                ConfigurationSection configurationSection =
                    ConfigurationManager.GetSection(
                        configFile, VIEW_NOTIFICATIONS);

                configurationSection.SetBool(IS_UNITY_DASHBOARD_NOTIFICATION_DISMISSED,
                    value);

                // Persisted immediately, so every call writes the config file, not just the
                // in-memory section.
                ConfigurationManager.Save(configFile);
            }

            /// <summary>
            /// Must stay distinct from the smart locks key, because both live in the same section.
            /// </summary>
            const string IS_UNITY_DASHBOARD_NOTIFICATION_DISMISSED =
                        "codereview.isunitydashboardnotificationdismissed";
        }

        public static class SmartLocks
        {
            public static bool IsNotificationDismissed(
                string configFile)
            {
                Codice.Utils.ConfigurationSection configurationSection =
                    Codice.Utils.ConfigurationManager.GetSection(
                        configFile, VIEW_NOTIFICATIONS);

                // Same default-to-false read as the code review flag, under its own key.
                return configurationSection.GetBool(IS_SMART_LOCKS_NOTIFICATION_DISMISSED, false);
            }

            public static void SaveIsNotificationDismissed(
                string configFile, bool value)
            {
                Codice.Utils.ConfigurationSection configurationSection =
                    Codice.Utils.ConfigurationManager.GetSection(
                        configFile, VIEW_NOTIFICATIONS);

                configurationSection.SetBool(IS_SMART_LOCKS_NOTIFICATION_DISMISSED, value);
                // Written straight after the set, as in the code review save.
                Codice.Utils.ConfigurationManager.Save(configFile);
            }

            const string IS_SMART_LOCKS_NOTIFICATION_DISMISSED =
                        "smartlocks.isnotificationdismissed";
        }

        /// <summary>
        /// Section shared by both nested classes, each storing its own key inside it.
        /// </summary>
        const string VIEW_NOTIFICATIONS = "viewnotifications";
    }
}
