/*
 * Abstract base for console commands. It sends all text through a console printer that is created
 * on first use, turns raw fields into machine-readable lines using separators taken from the
 * command line, and finds workspaces, repositories and commit comments from paths and options.
 * Subclasses implement Execute and the three text parts that GetDescription, GetUsage and GetHelp
 * join together. Call ReadMachineReadableOptions or SetMachineReadableSeparators before the raw
 * notify methods. Until then those methods fall back to plain messages, and fields are joined by a
 * single space. Printer and reader can be shared between commands through the Copy methods.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Commands;
using Codice.CM.Common;


namespace Codice.Client.BaseCommands
{
    public abstract class BaseConsoleCmd : Codice.Client.Commands.ICmdNotifier, Codice.Client.Common.ICommand
    {
        public abstract int Execute(CommandLineArguments cla);

        /// <summary>
        /// Rejects an option not in the list, telling the user which one.
        /// </summary>
        protected bool CheckOptions(CommandLineArguments cla, string[] options)
        {
            // On failure the error goes through the notifier interface, which by default writes it
            // with the printer's WriteErrorLine, and false tells the caller to stop.
            string error;
            if (CheckCommandOptions.Check(cla, options, out error))
                return true;

            ((Codice.Client.Commands.ICmdNotifier)this).NotifyError(error);
            return false;
        }

        protected abstract string DoGetDescription();
        protected abstract string DoGetUsage();
        protected abstract string DoGetHelp();

        public void SetConsolePrinter(IConsolePrinter printer)
        {
            // A null printer keeps the current one, so GetConsolePrinter still returns it or
            // creates the default shell printer.
            if (printer == null)
                return;

            mConsolePrinter = printer;
        }

        public void SetConsoleReader(IConsoleReader reader)
        {
            if (reader == null)
                return;

            mConsoleReader = reader;
        }

        public void CopyConsolePrinter(BaseConsoleCmd cmd)
        {
            // The field is copied directly, so copying from a command that has not printed yet
            // copies null, and this command then creates its own default printer on first use.
            mConsolePrinter = cmd.mConsolePrinter;
        }

        public void CopyConsoleReader(BaseConsoleCmd cmd)
        {
            mConsoleReader = cmd.mConsoleReader;
        }

        protected virtual void DoDisplayObject(object obj)
        {
        }

        protected void ReadMachineReadableOptions(CommandLineArguments cla)
        {
            // The flag is reset on every call from whether the option is present, but each
            // separator is only overwritten when its option is given, so earlier values or the
            // defaults stay otherwise.
            mbMachineReadable = (cla["--machinereadable"] != null);

            if (cla["--startlineseparator"] != null)
            {
                mStartLineSeparator = cla["--startlineseparator"];
            }

            if (cla["--endlineseparator"] != null)
            {
                mEndLineSeparator = cla["--endlineseparator"];
            }

            if (cla["--fieldseparator"] != null)
            {
                mFieldSeparator = cla["--fieldseparator"];
            }
        }

        public void DisplayObject(object obj)
        {
            DoDisplayObject(obj);
        }

        public void SetEncoding(System.Text.Encoding encoding)
        {
            GetConsolePrinter().SetEncoding(encoding);
        }

        public void NotifyMessage(string msg)
        {
            NotifyMessage(msg, false);
        }

        public virtual void NotifyMessage(string msg, bool isMachineReadable)
        {
            GetConsolePrinter().WriteLine(msg);
        }

        public virtual void NotifyRawMessage(string msg, params object[] rawFields )
        {
            // Outside machine-readable mode the human message is printed and the fields are
            // ignored.
            if (!mbMachineReadable)
            {
                NotifyMessage(msg, false);
                return;
            }

            string machineReadableFormat = GetMachineReadableFormat(rawFields);
            // The format is empty only when rawFields is null or empty, so in machine-readable
            // mode a call without fields prints nothing.
            if (machineReadableFormat == string.Empty)
                return;

            // In machine-readable mode msg is dropped and only the fields are printed, e.g. fields
            // "a" and 5 with default separators print "a 5".
            NotifyMessage(string.Format(machineReadableFormat, rawFields), true);
        }

        public void NotifyError(string msg)
        {
            NotifyError(msg, false);
        }

        public virtual void NotifyError(string msg, bool isMachineReadable)
        {
            GetConsolePrinter().WriteErrorLine(msg);
        }

        public virtual void NotifyRawError(string msg, params object[] rawFields)
        {
            if (!mbMachineReadable)
            {
                NotifyError(msg, false);
                return;
            }

            string machineReadableFormat = GetMachineReadableFormat(rawFields);
            if (machineReadableFormat == string.Empty)
                return;

            NotifyError(string.Format(machineReadableFormat, rawFields), true);
        }

        public void NotifyMessageWrite(string msg)
        {
            // Partial-line writes are suppressed in machine-readable mode, so output holds only
            // the formatted lines.
            if (mbMachineReadable)
                return;

            GetConsolePrinter().Write(msg);
        }

        public virtual void NotifyException(Exception ex, object obj)
        {
            // The exception goes back to the caller, and obj is not used here.
            throw ex;
        }

        protected void SetMachineReadableSeparators(
            string start, string field, string end)
        {
            mStartLineSeparator = start;
            mFieldSeparator = field;
            mEndLineSeparator = end;
        }

        protected static RepositoryInfo GetRepositoryFromPath(string path)
        {
            IWorkspaceTreeHandler workspaceTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            return workspaceTreeHandler.GetRepositoryFromPath(Platform.GetPath(path));
        }

        protected WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            return GetWorkspaceFromPath(path, true);
        }

        protected WorkspaceInfo GetCurrentWorkspace(bool bFailOnNull)
        {
            return GetWorkspaceFromPath(CurrentDirectory.Get(), bFailOnNull);
        }

        protected static RepositoryInfo GetCurrentRepository()
        {
            // Any failure, including not being inside a workspace, becomes null, so callers must
            // handle a missing repository.
            try
            {
                return GetRepositoryFromPath(CurrentDirectory.Get());
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        protected string GetWorkspacePath(CommandLineArguments cla)
        {
            // With neither option the current directory is used, and -wk wins when both options
            // are present.
            if ((cla["-wk"] == null) && (cla["--workspace"] == null))
                return Platform.GetPath(CurrentDirectory.Get());

            string wkOption = cla["-wk"];
            if (wkOption != null)
                return Platform.GetPath(wkOption);

            return Platform.GetPath(cla["--workspace"]);
        }

        protected string GetComment(CommandLineArguments cla)
        {
            // A comments file is tried first, then a non-empty command-line comment, then the
            // external editor if one is configured, and otherwise an empty string.
            string result = TryGetCommentFromFile(cla);

            // Only null falls through, so an existing but empty comments file still yields an
            // empty comment instead of the command-line one.
            if (result != null)
                return result;

            result = DoGetCommentFromCLI(cla);

            if (!string.IsNullOrEmpty(result))
                return result;

            if (ExternalEditorDefined())
                return DoGetCommentFromEditor();

            return string.Empty;
        }

        bool ExternalEditorDefined()
        {
            // An editor counts as configured only when the environment variable named by
            // CommentEditor.EDITOR is set and non-empty.
            string editor = Environment.GetEnvironmentVariable(CommentEditor.EDITOR);

            if (string.IsNullOrEmpty(editor))
                return false;

            return true;
        }

        string DoGetCommentFromEditor()
        {
            CommentEditor commentEditor = new CommentEditor(this);
            return commentEditor.CreateComment();
        }

        string DoGetCommentFromCLI(CommandLineArguments cla)
        {
            return cla.GetComment();
        }

        string TryGetCommentFromFile(CommandLineArguments cla)
        {
            string commentsFile = cla["-commentsfile"];

            if (string.IsNullOrEmpty(commentsFile))
                commentsFile = cla["--commentsfile"];

            if (String.IsNullOrEmpty(commentsFile))
                return null;

            // A missing or unreadable file returns null, so GetComment silently falls back to the
            // command-line comment.
            if (!System.IO.File.Exists(commentsFile))
                return null;

            try
            {
                using (System.IO.StreamReader st = new System.IO.StreamReader(commentsFile))
                {
                    return st.ReadToEnd();
                }
            }
            catch
            {
                return null;
            }
        }

        protected WorkspaceInfo GetWorkspaceFromArgument(IWorkspaceHandler wkHandler, string wk)
        {
            // El wk:#spec se sigue tratando a parte
            if (wk.StartsWith("wk:")) // it's a spec
                return GetWorkspaceFromSpec(wkHandler, wk);

            // Primero un a ruta
            WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath(Platform.GetPath(wk));

            // The path branch throws when the path is not in a workspace, while the spec branch
            // above reports a message and returns null, so callers must handle both outcomes.
            if (wkInfo == null)
                throw new CmException("ISNOT_WK", Platform.GetPath(wk));

            return wkInfo;
        }

        protected WorkspaceInfo GetWorkspaceFromSpec(IWorkspaceHandler wkHandler, string wkspec)
        {
            Codice.Client.Common.SpecGenerator generator = new Codice.Client.Common.SpecGenerator();
            WorkspaceSpec wksSpec = generator.GenWorkspaceSpec(wkspec);
            if (wksSpec == null)
            {
                // A spec that cannot be parsed and a spec that resolves to something other than a
                // workspace both print the same message and return null.
                NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorIncorrecWkspec));
                return null;
            }

            object result = new Codice.Client.Common.SpecResolver().GetObjectInfoFromSpec(wksSpec);
            WorkspaceInfo wkInfo = result as WorkspaceInfo;

            if (wkInfo == null)
                NotifyMessage(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorIncorrecWkspec));


            return wkInfo;
        }

        string GetMachineReadableFormat(object[] args)
        {
            if (args == null || args.Length == 0)
                return string.Empty;

            // One placeholder is built per field, e.g. three fields with start "<", field "|" and
            // end ">" give "<{0}|{1}|{2}>" for string.Format.
            IEnumerable<int> enums = Enumerable.Range(0, args.Length);

            IEnumerable<string> selectMany = enums.Select(i => "{" + i + "}");

            return mStartLineSeparator +
                    string.Join(mFieldSeparator, selectMany.ToArray()) +
                    mEndLineSeparator;
        }

        protected WorkspaceInfo GetWorkspaceFromPath(string path, bool bFailOnNull)
        {
            try
            {
                // Symbolic links are resolved before the lookup; if that fails, the exception is
                // rethrown only when bFailOnNull is set, otherwise the result is null.
                path = Codice.Client.Common.Platform.GetSymLinkPath(path);
            }
            catch
            {
                if (bFailOnNull)
                    throw;

                return null;
            }

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath(path);

            // With bFailOnNull the caller never receives null, because a path outside any
            // workspace raises ISNOT_WK instead.
            if (bFailOnNull && wkInfo == null)
            {
                throw new CmException("ISNOT_WK", path);
            }

            return wkInfo;
        }

        /// <summary>
        /// Tries to get the repserver from the current workspace
        /// </summary>
        internal static bool TryGetRepServerFromWorkspace(out string repServer)
        {
            // Each step returns false at the first missing piece (workspace, client path,
            // repository or server), leaving repServer null.
            repServer = null;

            WorkspaceInfo wk;
            if (!GetWorkspaceInfo.TryFromCurrentDirectory(out wk))
                return false;

            if (String.IsNullOrEmpty(wk.ClientPath))
                return false;

            RepositoryInfo repInfo;
            if (!GetRepositoryInfo.TryFromPath(wk.ClientPath, out repInfo))
                return false;

            if (String.IsNullOrEmpty(repInfo.Server))
                return false;

            repServer = repInfo.Server;
            return true;
        }

        protected XmlOutputConfig GetXmlOutputConfig(CommandLineArguments cla)
        {
            // Without --xml the result is null and output goes to the console; otherwise the --xml
            // value is the output file and the encoding comes from --encoding.
            if (cla["--xml"] == null)
                return null;

            return new XmlOutputConfig
            {
                OutputFile = cla["--xml"],
                Encoding = XmlOutputSerializer.GetEncoding(cla["--encoding"])
            };
        }

        public virtual string GetDescription(CommandLineArguments cla)
        {
            return DoGetDescription();
        }

        public virtual string GetUsage(CommandLineArguments cla)
        {
            // The texts build on each other: usage is description plus usage, and help adds the
            // help text after both.
            return DoGetDescription() + DoGetUsage();
        }

        public virtual string GetHelp(CommandLineArguments cla)
        {
            return DoGetDescription() + DoGetUsage() + DoGetHelp();
        }

        protected IBaseCommands BuildBaseCommands()
        {
            IBaseCommands commands = new BaseCommandsImpl();
            // Registering this command as notifier makes messages from the shared command
            // implementation go through this command's printer and machine-readable settings.
            commands.SetNotifier(this);

            return commands;
        }

        protected IConsolePrinter GetConsolePrinter()
        {
            // The shell printer is created on first use, so a printer set earlier with
            // SetConsolePrinter is never replaced.
            if (mConsolePrinter == null)
                mConsolePrinter = new ShellConsolePrinter();

            return mConsolePrinter;
        }

        protected IConsoleReader GetConsoleReader()
        {
            if (mConsoleReader == null)
                mConsoleReader = ReadersFactory.GetConsoleReader(null);

            return mConsoleReader;
        }

        /// <summary>
        /// With these defaults a machine-readable line has no start or end markers and fields
        /// separated by one space.
        /// </summary>
        protected bool mbMachineReadable = false;
        protected string mStartLineSeparator = string.Empty;
        protected string mEndLineSeparator = string.Empty;
        protected string mFieldSeparator = " ";

        IConsolePrinter mConsolePrinter = null;
        IConsoleReader mConsoleReader = null;

        internal const string ERROR_MSG_PREFIX = "ERROR";
        internal const string WARN_MSG_PREFIX = "WARN";

        public static bool IsOutputRedirected = true;
        public static bool IsInputRedirected = true;
    }
}
