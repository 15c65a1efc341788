/*
 * Checks user-supplied names and field values and throws a CmClientException with a message key
 * when a check fails. Each name check looks for any character from its own static blacklist. On a
 * hit it reports the caller's object type and a printable listing of that blacklist, built by
 * GetInvalidCharsString. The size check reports the field name, the actual length and the allowed
 * length; the empty check reports only the field name.
 */
using System;

namespace Codice.Client.Common
{
    public class ArgumentsCheck
    {
        /// <summary>
        /// Length limits named after database fields. CheckFieldSize compares against whatever
        /// limit the caller passes, so these only take effect when a caller passes them.
        /// </summary>
        public const int DB_SIZE_NAME_FIELD = 100;
        public const int DB_SIZE_PATH_FIELD = 1000;
        public const int DB_SIZE_VALUES_FIELD = 1000;

        public static void CheckRepositoryName(string repName, string objectType)
        {
            // An empty name passes. IndexOfAny needs a non-null string, so callers must not pass
            // null.
            if (repName.IndexOfAny(InvalidCharsForRepositoryNames) != -1)
            {
                throw new CmClientException("INVALID_CHARS_IN_NAME",
                    objectType,
                    GetInvalidCharsString(InvalidCharsForRepositoryNames));
            }
        }
        public static void CheckRepSpec(string repSpec, string objectType)
        {
            // The repository spec set is narrower than the repository name set, so '@' and ':' are
            // accepted here.
            if (repSpec.IndexOfAny(InvalidCharsForRepSpecs) != -1)
            {
                throw new CmClientException("INVALID_CHARS_IN_NAME",
                    objectType,
                    GetInvalidCharsString(InvalidCharsForRepSpecs));
            }
        }

        public static void CheckLabelName(string labelName, string objectType)
        {
            if (labelName.IndexOfAny(InvalidCharsForLabelNames) != -1)
            {
                throw new CmClientException("INVALID_CHARS_IN_NAME",
                    objectType,
                    GetInvalidCharsString(InvalidCharsForLabelNames));
            }
        }

        public static void CheckObjectName(string name, string objectType)
        {
            // Object names are the only ones here that also reject '/'.
            if (name.IndexOfAny(InvalidCharsForObjectsNames) != -1)
            {
                throw new CmClientException("INVALID_CHARS_IN_NAME",
                    objectType,
                    GetInvalidCharsString(InvalidCharsForObjectsNames));
            }
        }

        public static void CheckFieldSize(string fieldValue, string fieldName, int fieldSize)
        {
            // Null passes this check, and length is counted in UTF-16 chars. A 101-char value with
            // fieldSize 100 throws with 101 and 100 as arguments.
            if (fieldValue != null &&
                fieldValue.Length > fieldSize)
            {
                throw new CmClientException("FIELD_TOO_LONG",
                    fieldName,
                    fieldValue.Length,
                    fieldSize);
            }
        }

        public static void CheckFieldEmpty(string fieldValue, string fieldName)
        {
            // Null and "" both throw, but a whitespace-only value passes.
            if (string.IsNullOrEmpty(fieldValue))
            {
                throw new CmClientException("FIELD_EMPTY",
                    fieldName);
            }
        }

        public static void CheckSecuredPathName(string name)
        {
            // The reported object type is the localized secured-path field, not a caller argument.
            // This set adds '&' but does not reject CR or LF.
            if (name.IndexOfAny(InvalidCharsForSecuredPaths) != -1)
            {
                throw new CmClientException("INVALID_CHARS_IN_NAME",
                    LocalizedField.GetSecuredPathField(),
                    GetInvalidCharsString(InvalidCharsForSecuredPaths));
            }
        }

        static string GetInvalidCharsString(char[] invalidChars)
        {
            // CR and LF are turned into the visible text \r and \n so the message does not break
            // lines. For example, the label set prints as @#:"?'\n\r.
            return new string(invalidChars)
                .Replace("\r", "\\r")
                .Replace("\n", "\\n");
        }

        public static char[] InvalidCharsForLabelNames = new char[] { '@', '#', ':', '\"', '?', '\'', '\n', '\r' };

        public static char[] InvalidCharsForObjectsNames = new char[] { '@', '#', '/', ':', '\"', '?', '\'', '\n', '\r' };

        public static char[] InvalidCharsForRepositoryNames = new char[] { '@', '#', ':', '\"', '?', '\'', '\n', '\r' };

        public static char[] InvalidCharsForRepSpecs = new char[] { '#', '\"', '?', '\'', '\n', '\r' };

        private static char[] InvalidCharsForSecuredPaths = new char[] { '@', '#', ':', '\"', '?', '\'', '&' };
    }
}
