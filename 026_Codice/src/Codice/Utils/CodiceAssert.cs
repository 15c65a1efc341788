using System;

namespace Codice.Utils
{
    /// <summary>
    /// Checks of what a caller hands in; a failed check throws with the given message.
    /// </summary>
    public static class CodiceAssert
    {
        public static void IsNotNull(object target, string message)
        {
            if (target == null)
                throw new Exception(message);
        }
    }
}
