/*
 * Carries the paths, comment, time and flags of a check-in request.
 */
using System;

namespace Codice.Client.Commands.CheckIn
{
    public class CheckinParams
    {
        public string[] paths;
        public string comment;
        public DateTime time;
        public CheckinFlags flags;
    }
}
