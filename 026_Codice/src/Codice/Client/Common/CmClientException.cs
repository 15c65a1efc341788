/*
 * Client-side variant of CmException whose message key is translated through
 * ClientCommonLocalization instead of the common and server catalogs. Construction, arguments and
 * serialization are handled by the base class.
 */
using System;
using System.Runtime.Serialization;

using Codice.LogWrapper;

namespace Codice.Client.Common
{
    public class CmClientException : Codice.CM.Common.CmException
    {
        public CmClientException(string messageId) : base(messageId)
        {
        }

        public CmClientException(string messageId, params object[] param) : base(messageId, param)
        {
        }

        public CmClientException(
            Exception innerException,
            string messageId) : base(innerException, messageId)
        {
        }

        public CmClientException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }

        public CmClientException(
            Exception innerException,
            string messageId,
            params object[] param) :
            base(innerException, messageId, param)
        {
        }

        /// <summary>
        /// Uses the same order as the base getter: translated key, then default message, then
        /// generic text. It is repeated here because the base translation helpers are private and
        /// cannot be overridden.
        /// </summary>
        public override string Message
        {
            get
            {
                string localizedMessage;
                if (TryGetLocalizedMessage(KeyMessage, out localizedMessage))
                    return localizedMessage;

                if (!string.IsNullOrEmpty(mDefaultMessage))
                    return mDefaultMessage;

                return "An error occurred processing the request. No more information is " +
                    "available. Please check the logs to get more information.";
            }
        }

        /// <summary>
        /// Hides the base helper rather than overriding it. GetObjectData still runs in the base
        /// class, so the default message stored when serializing comes from the base catalogs, not
        /// from this one.
        /// </summary>
        bool TryGetLocalizedMessage(string keyMessage, out string message)
        {
            try
            {
                message = GetMessageForLegacyResxKey(keyMessage, GetExceptionArguments());
                return true;
            }
            catch
            {
                mLog.ErrorFormat("Failed to translate key {0} from exception", keyMessage);
                message = null;
                return false;
            }
        }

        /// <summary>
        /// Has no second catalog to fall back on. Any lookup or format exception is caught by
        /// TryGetLocalizedMessage, and Message then uses the default or generic text.
        /// </summary>
        static string GetMessageForLegacyResxKey(string keyMessage, object[] arguments)
        {
            ClientCommonLocalization.Name messageId =
                ClientCommonLocalization.ConvertLegacyResxKeyToName(keyMessage);

            if (arguments == null)
                return ClientCommonLocalization.GetString(messageId);

            return ClientCommonLocalization.GetString(messageId, arguments);
        }

        static ILog mLog = LogManager.GetLogger("CmClientException");
    }
}
