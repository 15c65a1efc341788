using System;

namespace Burst.Bcl
{
    /// <summary>
    /// An error of the command line's own steps; only its message (and inner exception) is shown to the user.
    /// </summary>
    public class BclAppException : Exception
    {
        public BclAppException(string message) : base(message)
        {
        }

        public BclAppException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
