/*
 * Constant event keys for the Gluon help system, grouped into explorer and checkin actions; only
 * the string values exist at run time.
 */
namespace PlasticGui.Gluon.Help
{
    public static class GluonHelpEventKeys
    {
        public const string ExplorerSearch = "explorer-search";
        public const string ExplorerContextMenu = "explorer-context-menu";
        public const string ExplorerCheckout = "explorer-checkout";
        public const string ExplorerHistory = "explorer-history";

        public const string CheckinOpen = "checkin-open";
        public const string CheckinDone = "checkin-done";
    }
}
