/*
 * Gives static access to the web REST, main and config API implementations. Each is created during
 * type initialization and can be replaced through the ForTesting setters. The fields are volatile,
 * so a replacement made on one thread is seen by readers on other threads.
 */
using PlasticGui.WebApi;

namespace PlasticGui
{
    public static class Plastic
    {
        public static IPlasticWebRestApi WebRestAPI
        {
            get { return mWebRestAPIInstance; }
        }

        public static IPlasticAPI API
        {
            get { return mAPIInstance; }
        }

        public static IPlasticConfigAPI ConfigAPI
        {
            get { return mConfigAPIInstance; }
        }

        /// <summary>
        /// Replaces the instance process-wide for every later caller; nothing here restores the
        /// default.
        /// </summary>
        public static void InitializeWebRestAPIForTesting(IPlasticWebRestApi api)
        {
            mWebRestAPIInstance = api;
        }

        public static void InitializeAPIForTesting(IPlasticAPI api)
        {
            mAPIInstance = api;
        }

        public static void InitializeConfigAPIForTesting(IPlasticConfigAPI api)
        {
            mConfigAPIInstance = api;
        }

        static volatile IPlasticWebRestApi mWebRestAPIInstance = new PlasticWebRestApi();
        static volatile IPlasticAPI mAPIInstance = new PlasticAPI();
        static volatile IPlasticConfigAPI mConfigAPIInstance = new PlasticConfigAPI();
    }
}
