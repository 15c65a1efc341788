/*
 * Binds an ICommand to the names it can be invoked by: a long name plus optional short and
 * alternative names. It registers the command under all of them in a shared lookup dictionary.
 * IsVisible and CommandType are settable flags that start as visible and Essential.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Common
{
    public class CommandWithName
    {
        public string ShortCommandName
        {
            get { return mShortCommandName; }
        }

        public string LongCommandName
        {
            get { return mLongCommandName; }
        }

        public ICommand Command
        {
            get { return mCommand; }
        }

        public bool IsVisible
        {
            get { return mbVisible; }
            set { mbVisible = value; }
        }

        public CommandType CommandType
        {
            get { return mCommandType; }
            set { mCommandType = value; }
        }

        /// <summary>
        /// Leaves the short name empty, so RegisterCommand adds this command only under its long
        /// name.
        /// </summary>
        public CommandWithName(string longCommandName,
            ICommand command)
        {
            mLongCommandName = longCommandName;
            mCommand = command;
        }

        public CommandWithName(string shortCommandName,
            string longCommandName,
            ICommand command)
        {
            mShortCommandName = shortCommandName;
            mLongCommandName = longCommandName;
            mCommand = command;
        }

        public CommandWithName(string shortCommandName,
            string longCommandName,
            string[] alternativeCommandNames,
            ICommand command)
        {
            mShortCommandName = shortCommandName;
            mLongCommandName = longCommandName;
            mAlternativeCommandNames = alternativeCommandNames;
            mCommand = command;
        }

        /// <summary>
        /// Uses Dictionary.Add, so a name already in the dictionary throws ArgumentException,
        /// including a short name equal to the long one. Names added before the clash stay
        /// registered. Empty names are skipped; a null name is not, and it throws.
        /// </summary>
        public void RegisterCommand(ref Dictionary<string, CommandWithName> commands)
        {
            if (ShortCommandName != String.Empty)
            {
                commands.Add(ShortCommandName, this);
            }

            if (LongCommandName != String.Empty)
            {
                commands.Add(LongCommandName, this);
            }

            if (mAlternativeCommandNames == null)
                return;

            foreach (string iter in mAlternativeCommandNames)
                commands.Add(iter, this);
        }

        string mShortCommandName = String.Empty;
        string mLongCommandName = String.Empty;
        string[] mAlternativeCommandNames = null;
        bool mbVisible = true;
        ICommand mCommand = null;
        CommandType mCommandType = CommandType.Essential;
    }
}
