/*
 * Stores a message key with format arguments and resolves the localized text on every read of
 * Message, converting the legacy key to a localization name first. Any exception during lookup is
 * logged and the raw key is returned instead, so reading Message does not fail because of the
 * lookup.
 */
using Codice.LogWrapper;

namespace Codice.CM.Common
{
    [System.Serializable()]
    public class PlasticMessage
    {
        public PlasticMessage(string key, params string[] args)
        {
            mKey = key;
            mMsgArgs = args;
        }

        public string Message
        {
            get { return GetLocalizedMessage(mKey, mMsgArgs); }
        }

        public string GetKey() { return mKey; }
        public string[] GetMsgArgs() { return mMsgArgs; }

        static string GetLocalizedMessage(string msgKey, string[] msgArgs)
        {
            try
            {
                return GetMessageForLegacyResxKey(msgKey, msgArgs);
            }
            catch
            {
                mLog.ErrorFormat("Failed to translate key {0}", msgKey);
                return msgKey;
            }
        }

        static string GetMessageForLegacyResxKey(string keyMessage,
            object[] arguments)
        {
            CommonTypesLocalization.Name localizedName =
                CommonTypesLocalization.ConvertLegacyResxKeyToName(keyMessage);

            // Passing an explicit null, as in new PlasticMessage(key, null), selects the overload
            // without arguments; passing no arguments yields an empty array and takes the
            // formatting overload.
            if (arguments == null)
                return CommonTypesLocalization.GetString(localizedName);

            return CommonTypesLocalization.GetString(localizedName, arguments);
        }

        string mKey = string.Empty;
        string[] mMsgArgs = null;

        static ILog mLog = LogManager.GetLogger("PlasticMessage");
    }
}
