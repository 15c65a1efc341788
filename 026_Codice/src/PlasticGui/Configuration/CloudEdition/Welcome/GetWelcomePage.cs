using Codice.Client.Common.Threading;
using Codice.LogWrapper;
using Codice.Utils;

using PlasticGui.WebApi;
using PlasticGui.WebApi.Responses;

namespace PlasticGui.Configuration.CloudEdition.Welcome
{
    /// <summary>
    /// Asks the web API for an organization's welcome page and opens it in the browser. A
    /// failure is only logged: the account that was just saved stays usable without it.
    /// </summary>
    public static class GetWelcomePage
    {
        public static void Run(
            IPlasticWebRestApi restApi,
            string cloudServer,
            bool bIsModal)
        {
            WelcomePageResponse response = null;

            IThreadWaiter waiter = bIsModal ?
                ThreadWaiter.GetModalWaiter() :
                ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    response = restApi.GetWelcomePage(cloudServer);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        mLog.ErrorFormat("Cannot get the welcome page of {0}: {1}",
                            cloudServer, waiter.Exception.Message);
                        return;
                    }

                    if (response.Error != null)
                    {
                        mLog.ErrorFormat("Cannot get the welcome page of {0}: {1}",
                            cloudServer, response.Error.Message);
                        return;
                    }

                    if (string.IsNullOrEmpty(response.Url))
                        return;

                    OpenBrowser.TryOpen(response.Url);
                });
        }

        static readonly ILog mLog = LogManager.GetLogger("GetWelcomePage");
    }
}
