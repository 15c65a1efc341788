/*
 * Defines an experimental autoci command whose Execute always reports an error and returns 1,
 * together with a watcher loop that turns queued file paths into checkins. ThreadRun runs on a
 * worker thread with a shared ThreadRunParams object. The queue object serves as both the lock and
 * the wait target, so anything enqueuing must do so under that lock and pulse it to wake the
 * worker. The worker drains the queue, applies local changes and checks in the collected files,
 * repeating until Exit is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Codice.CM.Common;

using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class AutoCheckinCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return "autoci command\n"+
                "This is an experimental command to watch for changes on a given path\n"+
                "and perform a checkin of the changed file each time a change happens.\n\n"+
                "Usage:\n"+
                "cm autoci path-to-watch\n";
        }

        protected override string DoGetUsage()
        {
            return string.Empty;
        }

        protected override string DoGetHelp()
        {
            return string.Empty;
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            notifier.NotifyError("This command only runs in .net core builds");
            return 1;
        }

        class ThreadRunParams
        {
            internal Queue<string> FileQueue;
            /// <summary>
            /// Marked volatile so the worker sees a change made on another thread. It is only
            /// tested at the top of each iteration, so a worker blocked in Monitor.Wait still needs
            /// a pulse to notice it.
            /// </summary>
            internal volatile bool Exit;

            internal WorkspaceInfo WkInfo;
            internal ICmdNotifier Notifier;
        }

        static void ThreadRun(object o)
        {
            ThreadRunParams x = o as ThreadRunParams;
            BaseCommandsImpl cmd = new BaseCommandsImpl();

            while (!x.Exit)
            {
                try
                {
                    bool lockTaken = false;
                    List<string> paths = new List<string>();

                    try
                    {
                        Monitor.Enter(x.FileQueue, ref lockTaken);

                        // Releases the lock while waiting and reacquires it once pulsed. The sleep
                        // below keeps holding the lock, so other threads locking the queue wait
                        // those 500 ms.
                        Monitor.Wait(x.FileQueue);

                        // wait for some time, to avoid busy waiting
                        // and see if other files are also changed
                        Thread.Sleep(500);

                        while (x.FileQueue.Count > 0)
                        {
                            string path = x.FileQueue.Dequeue();

                            // Paths that no longer exist as files are skipped, as are path strings
                            // beginning with a dot.
                            if (!File.Exists(path))
                                continue;

                            if (path.StartsWith("."))
                                continue;

                            paths.Add(path);
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(x.FileQueue);
                    }

                    // The lock has already been released before the slow apply and checkin. A
                    // wake-up that yields no usable paths goes straight back to waiting.
                    if (paths.Count == 0)
                        continue;

                    // Adds private and changed items, including dependencies, before checkin. Move
                    // matching uses AllowedChangesPerUnit 0.2 and matches across file extensions
                    // for both text and binary files.
                    ApplyLocalChangesOptions operationOptions = new ApplyLocalChangesOptions();
                    operationOptions.bIncludeDependencies = true;
                    operationOptions.MatchingOptions = new MovedMatchingOptions();
                    operationOptions.MatchingOptions.AllowedChangesPerUnit = 0.2;
                    operationOptions.MatchingOptions.bTxtMatchingOnlySameExtension = false;
                    operationOptions.MatchingOptions.bBinMatchingOnlySameExtension = false;
                    operationOptions.TypesToApply = ChangeTypes.Private | ChangeTypes.Changed;
                    operationOptions.Operation = DependenciesOperation.Checkin;

                    ApplyLocalChangesCmd.ApplyChanges(
                        x.WkInfo, paths, operationOptions, x.Notifier);

                    CheckinParams par = new CheckinParams();
                    par.comment = "Auto-checkin";
                    par.flags = CheckinFlags.None;
                    par.paths = paths.ToArray();

                    CheckinResult result = cmd.CheckIn(par);

                    x.Notifier.NotifyMessage(
                        "Checkin: " + result.ChangedTree.RevInfo.Changeset);
                }
                catch (Exception ex)
                {
                    // Any failure is reported and the loop continues, so one bad batch does not
                    // stop watching; the paths of that batch are local to the iteration and are
                    // not retried.
                    x.Notifier.NotifyError(ex.Message);
                }
            }
        }
    }
}
