/*
 * Exception carrying the localized too-many-differences message, optionally wrapping the
 * OutOfMemoryException behind it; its constructors are internal to this assembly.
 */
namespace Codice.CM.Client.Differences
{
    using System;

    public class TooManyDifferencesException : Exception
    {
        internal TooManyDifferencesException(OutOfMemoryException innerException) : base(
            DifferencesLocalization.GetString(DifferencesLocalization.Name.TooManyDifferences),
            innerException)
        { }

        internal TooManyDifferencesException() : base(
            DifferencesLocalization.GetString(DifferencesLocalization.Name.TooManyDifferences))
        { }
    }
}
