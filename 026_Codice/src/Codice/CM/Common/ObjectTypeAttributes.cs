/*
 * Holds a case-insensitive map from attribute names to their query attribute type, filled by
 * AddAttribute and read either by name lookup or as a sorted name list.
 */
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    public class ObjectTypeAttributes
    {
        public void AddAttribute(string name, EnumQueryAttributeType type)
        {
            mAttributes.Add(name, type);
        }

        public EnumQueryAttributeType GetAttributeType(string name)
        {
            if (mAttributes.ContainsKey(name))
                return mAttributes[name];
            else
                throw new CmException("FIND_ATTR_NOT_EXIST", name);                       
        }


        /// <summary>
        /// Names that differ only in case are the same key, so adding such a pair makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        Dictionary<string, EnumQueryAttributeType> mAttributes = new Dictionary<string, EnumQueryAttributeType>(
            StringComparer.InvariantCultureIgnoreCase);

        public List<string> GetAttributeList()
        {
            List<string> result = new List<string>(mAttributes.Keys);
            result.Sort();
            return result;
        }
    }
}
