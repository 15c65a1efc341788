/*
 * Turns an exception and its inner chain into localized text for the user, keeping at most the
 * outermost message and one deeper message.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class ExceptionTextHelper
    {
        public static string GetExceptionText(Exception ex)
        {
            if (ex == null)
                return string.Empty;

            return GetExceptionText(ex, 0);
        }

        static string GetExceptionText(Exception ex, int level)
        {
            string exceptionText = Localization.GetCorrectExceptionMessage(ex.Message);

            if (ex.InnerException == null)
                return exceptionText;

            if (exceptionText.Contains(Localization.GetCorrectExceptionMessage(ex.InnerException.Message)))
                return exceptionText;

            // The outer text is kept, and deeper levels skip their own text until an exception has
            // no inner exception or already contains its inner's text. For example, for A wrapping
            // B wrapping C with no containment, the result is "A\r\nC".
            if (level == 0)
                return exceptionText + "\r\n" + GetExceptionText(ex.InnerException, level + 1);

            return GetExceptionText(ex.InnerException, level + 1) ?? "";
        }
    }
}
