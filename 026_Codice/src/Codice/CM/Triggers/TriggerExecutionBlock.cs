/*
 * Holds the data for running one group of triggers against a repository: the trigger filter, the
 * repository name, the input lines and two dictionaries of variables. The getters return the live
 * collections, so callers fill the input and variables by mutating them in place.
 */
using Codice.CM.Common;
using System.Collections.Generic;

namespace Codice.CM.Triggers
{
    public class TriggerExecutionBlock
    {
        public TriggerExecutionBlock(EnumTriggerType type, EnumTriggerEventType eventType, string filter, string repName)
        {
            mTriggerType = type;
            mTriggerEventType = eventType;
            mTriggerFilter = filter;
            mRepName = repName;
        }
        public string TriggerFilter
        {
            get
            {
                return mTriggerFilter;
            }
        }

        /// <summary>
        /// Created on first access, so a block whose input is never read allocates no list; every
        /// later call returns the same instance.
        /// </summary>
        public List<string> Input
        {
            get
            {
                if (mInput == null)
                    mInput = new List<string>();

                return mInput;
            }
        }

        public Dictionary<string, string> Variables
        {
            get
            {
                return mVariables;
            }
        }

        /// <summary>
        /// Separate from Variables; the email client reads its private settings from a dictionary
        /// with keys of this form.
        /// </summary>
        public Dictionary<string, string> TriggerVariables
        {
            get
            {
                return mPlasticTriggerVariables;
            }
        }

        public string RepName
        {
            get
            {
                return mRepName;
            }
        }

        Codice.CM.Common.EnumTriggerType mTriggerType;
        Codice.CM.Common.EnumTriggerEventType mTriggerEventType;
        string mTriggerFilter;
        string mRepName;
        List<string> mInput = null;
        Dictionary<string, string> mVariables = new Dictionary<string, string>();
        Dictionary<string, string> mPlasticTriggerVariables = new Dictionary<string, string>();
    }
}
