/*
 * Serializable pairing of one reviewer identity with that reviewer's status.
 */
using System;

namespace Codice.CM.Common
{
    [System.Serializable()]
    public class CodeReviewerInfo
    {
        public SEID Reviewer;
        public CodeReviewStatus Status;
    }
} //namespace Codice.CM.Common
