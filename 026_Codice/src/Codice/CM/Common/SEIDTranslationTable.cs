/*
 * Serializable list of name pairs, each entry holding one old and one new name.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class SEIDTranslationTable
    {
        public SEIDTranslationEntry[] Entries;
    }

    [Serializable]
    public class SEIDTranslationEntry
    {
        public string OldName;
        public string NewName;
    };
}
