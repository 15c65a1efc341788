/*
 * Plain description of a change list: name, description, persistence flag and type.
 */
using System;


namespace Codice.Client.Commands
{
    public class ChangeListInfo
    {
        public string Name;
        public string Description;
        public bool IsPersistent;
        public ChangeListType Type;
    }
}
