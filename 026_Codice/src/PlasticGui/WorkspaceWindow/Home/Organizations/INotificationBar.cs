using PlasticGui.WebApi.Responses;
using PlasticGui.WorkspaceWindow.NotificationBar;

namespace PlasticGui.WorkspaceWindow.Home.Organizations
{
    /// <summary>
    /// The bar that shows a cloud organization's subscription and contact actions; the GUI
    /// implements it. Null actions clear it.
    /// </summary>
    public interface INotificationBar
    {
        void SetActions(
            CloudServerInfo cloudServerInfo,
            CloudOrganizationHelpActionsResponse.Action subscriptionAction,
            CloudOrganizationHelpActionsResponse.Action contactAction);
    }
}
