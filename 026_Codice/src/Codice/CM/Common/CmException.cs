/*
 * Exception whose base message is a localization key rather than display text. Message translates
 * that key with the stored arguments, first through CommonTypesLocalization and then through
 * ServerLocalization. If translation fails it falls back to a default message, and finally to a
 * fixed generic text. The arguments and the default message travel through binary serialization in
 * one object array, with the default message appended behind a marker constant so the receiving
 * side can split them apart again. Serializing also resolves and stores the translated text, so a
 * deserialized copy can still show it if its own lookup fails.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Codice.LogWrapper;

namespace Codice.CM.Common
{
    [Serializable]
    public class CmException : System.Exception
    {
        public CmException(string messageId) : base(messageId)
        {
        }

        /// <summary>
        /// The arguments are kept for formatting the localized text, while the key itself stays in
        /// base.Message, which KeyMessage exposes.
        /// </summary>
        public CmException(string messageId, params object[] param) : base(messageId)
        {
            mExceptionArgs = param;
        }

        public CmException(
            Exception innerException,
            string messageId):
        base(messageId, innerException)
        {
        }

        public CmException(Exception innerException, string messageId, params object[] param) :
            base(messageId, innerException)
        {
            mExceptionArgs = param;
        }

        /// <summary>
        /// Reads the combined array written by GetObjectData and splits it back into arguments and
        /// default message. If the array has no marker pair, all of it becomes the arguments and
        /// the default message stays null.
        /// </summary>
        public CmException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            object[] serializationArgs = info.GetValue("mExceptionArgs", typeof(object[])) as object[];
            mExceptionArgs = GetExceptionArgsFromSerializationArgs(serializationArgs);
            mDefaultMessage = GetDefaultMessageFromSerializationArgs(serializationArgs);
        }

        /// <summary>
        /// Virtual so derived types can supply arguments from elsewhere; both translation and
        /// serialization read arguments through this method rather than the field.
        /// </summary>
        public virtual object[] GetExceptionArguments()
        {
            return mExceptionArgs;
        }

        /// <summary>
        /// Builds the array stored under mExceptionArgs. Example: arguments {"x", 3} with default
        /// "Not found" give {"x", 3, marker, "Not found"}; with no default message the result is
        /// just {"x", 3}, and with neither it is an empty array.
        /// </summary>
        public object[] GetExceptionArgsForSerialization()
        {
            List<object> serializationArgs = new List<object>();

            object[] exceptionArgs = GetExceptionArguments();
            if (exceptionArgs != null)
                serializationArgs.AddRange(exceptionArgs);

            // May translate the key here and cache the result in mDefaultMessage as a side effect.
            string defaultMessage = TryGetDefaultMessage();
            if (!string.IsNullOrEmpty(defaultMessage))
            {
                serializationArgs.Add(DEFAULT_MESSAGE_SIGNATURE);
                serializationArgs.Add(defaultMessage);
            }

            return serializationArgs.ToArray();
        }

        /// <summary>
        /// Order is translated key, then the default message, then generic text; translation
        /// failures are logged and never thrown from this getter.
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

        public string KeyMessage { get { return base.Message; } }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("mExceptionArgs", GetExceptionArgsForSerialization(), typeof(object[]));
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Used as fallback text when the key cannot be translated, and carried along when the
        /// exception is serialized.
        /// </summary>
        public void SetDefaultMessage(string defaultMessage)
        {
            mDefaultMessage = defaultMessage;
        }

        /// <summary>
        /// Removes the trailing marker and message pair when present. Example: {"x", marker, "msg"}
        /// becomes {"x"}, and {marker, "msg"} becomes empty. Arrays without the pair, including
        /// null, are returned as they are. Resize allocates a new array, so the caller's array is
        /// left intact.
        /// </summary>
        public static object[] GetExceptionArgsFromSerializationArgs(object[] serializationArgs)
        {
            if (!ContainsDefaultMessage(serializationArgs))
                return serializationArgs;

            Array.Resize(ref serializationArgs, serializationArgs.Length - 2);
            return serializationArgs;
        }

        /// <summary>
        /// Returns the last element when the marker sits just before it; null when there is no pair
        /// or the last element is not a string.
        /// </summary>
        public static string GetDefaultMessageFromSerializationArgs(object[] serializationArgs)
        {
            if (!ContainsDefaultMessage(serializationArgs))
                return null;

            return serializationArgs[serializationArgs.Length - 1] as string;
        }

        /// <summary>
        /// Prefers a default message that is already set. Otherwise it tries the translation and,
        /// through the out parameter, writes the result into mDefaultMessage, which is null after a
        /// failed attempt.
        /// </summary>
        string TryGetDefaultMessage()
        {
            if (!string.IsNullOrEmpty(mDefaultMessage))
                return mDefaultMessage;

            TryGetLocalizedMessage(KeyMessage, out mDefaultMessage);
            return mDefaultMessage;
        }

        /// <summary>
        /// Any exception from lookup or formatting, such as a placeholder without a matching
        /// argument, is swallowed and logged, so callers only see false.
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
        /// A CommonTypesLocalization result equal to the enum value's name is treated as having no
        /// text for this key, and the key is then looked up in ServerLocalization instead.
        /// </summary>
        static string GetMessageForLegacyResxKey(string keyMessage, object[] arguments)
        {
            CommonTypesLocalization.Name messageId =
                CommonTypesLocalization.ConvertLegacyResxKeyToName(keyMessage);

            string localizationMessage = GetMessageFromCommonTypesLocalization(messageId, arguments);

            if (!localizationMessage.Equals(messageId.ToString()))
                return localizationMessage;

            return GetMessageFromServerLocalization(keyMessage, arguments);
        }

        static string GetMessageFromCommonTypesLocalization(
            CommonTypesLocalization.Name messageId, object[] arguments)
        {
            if (arguments == null)
                return CommonTypesLocalization.GetString(messageId);

            return CommonTypesLocalization.GetString(messageId, arguments);
        }

        static string GetMessageFromServerLocalization(string key, object[] arguments)
        {
            // Even with no arguments the text still goes through String.Format with an empty
            // array, so text containing placeholders throws and ends in the catch of
            // TryGetLocalizedMessage.
            if (arguments == null)
            {
                return String.Format(
                    ServerLocalization.GetString(key), new object[] { });
            }

            return String.Format(
                ServerLocalization.GetString(key), arguments);
        }

        /// <summary>
        /// The pair counts only when there are at least two elements and the second-to-last equals
        /// the marker, so a one-element array never matches.
        /// </summary>
        static bool ContainsDefaultMessage(object[] serializationArgs)
        {
            return serializationArgs != null &&
                serializationArgs.Length > 1 &&
                DEFAULT_MESSAGE_SIGNATURE.Equals(serializationArgs[serializationArgs.Length - 2]);
        }

        /// <summary>
        /// Marker separating the arguments from the appended default message; data that was already
        /// serialized can only be split again with this same value.
        /// </summary>
        const string DEFAULT_MESSAGE_SIGNATURE = "C3F75571-5A41-4B99-B42E-ABDEF5136516";

        /// <summary>
        /// Protected so derived exceptions can read these fields; CmClientException's Message reads
        /// mDefaultMessage directly.
        /// </summary>
        protected object[] mExceptionArgs = null;
        protected string mDefaultMessage;

        static ILog mLog = LogManager.GetLogger("CommonException");
    }
}
