/*
 * User or group identity whose equality needs the same IsGroup and a culture-sensitive,
 * case-sensitive String.Compare match of names.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class SecurityMember
    {
        public SecurityMember(string name, bool isGroup)
        {
            Name = name;
            IsGroup = isGroup;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SecurityMember))
                return false;

            SecurityMember other = (SecurityMember)obj;

            return String.Compare(Name, other.Name) == 0 && IsGroup == other.IsGroup;
        }

        /// <summary>
        /// Throws if Name is null; the IsGroup hash is XORed into the name hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ IsGroup.GetHashCode();
        }

        public string Name;
        public bool IsGroup;
    };
}
