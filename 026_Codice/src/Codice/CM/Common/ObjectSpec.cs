/*
 * Empty serializable root of the spec hierarchy; subclasses add the fields.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class ObjectSpec
    {
        public ObjectSpec()
        {
        }
    }
}
