/*
 * Runs an external trigger executable as a child process, feeds it input lines on standard input
 * and returns its exit code and standard output. Execute builds the Process with redirected
 * streams and the caller's environment, then TryExecute starts it and writes the input. TryExecute
 * then closes stdin, waits up to the timeout and collects output through OutputAsyncReader;
 * Execute closes the process afterwards in all cases. A failed start becomes either a DidNotRun
 * result or a CmException, depending on bFailOnMissing and the exception type. A timeout or
 * unreadable output always throws CmException.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.CM.Triggers
{
    internal static class NetProcess
    {
        const string ERROR_TRIGGER_CM_EXCEPTION = "ERROR_TRIGGER_EXCEPTION";

        /// <summary>
        /// The finally block closes the process whether TryExecute returns or throws; if
        /// BuildProcess throws, p is still null and there is nothing to close.
        /// </summary>
        internal static Result Execute(
            string executable,
            string parameters,
            TriggerInfo trigger,
            IList input,
            IDictionary environmentVariables,
            bool bFailOnMissing,
            int timeoutMilliseconds)
        {
            Process p = null;

            try
            {
                p = BuildProcess(
                    executable, parameters, environmentVariables);

                return TryExecute(
                    p, input, trigger, bFailOnMissing, timeoutMilliseconds);
            }
            finally
            {
                if (p != null)
                    TryCloseProcess(p);
            }
        }

        static Process BuildProcess(
            string executable,
            string parameters,
            IDictionary environmentVariables)
        {
            Process p = new Process();
            p.StartInfo.FileName = executable;
            p.StartInfo.Arguments = parameters;
            p.StartInfo.CreateNoWindow = true;
            // Shell execution must be off for stream redirection and custom environment variables
            // to be allowed.
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;

            // In trigger process, MONO_PATH should not be set to custom assemblies folder.
            // This is done to avoid using incorrect assemblies set in MONO_PATH.
            p.StartInfo.EnvironmentVariables["MONO_PATH"] = string.Empty;

            // For a bare name like "hook" GetDirectoryName returns an empty string, so the child
            // keeps the current working directory; otherwise it runs from the executable's folder
            // when that folder exists.
            string workingDirectory = Path.GetDirectoryName(executable);

            if (!string.IsNullOrEmpty(workingDirectory) && Directory.Exists(workingDirectory))
                p.StartInfo.WorkingDirectory = workingDirectory;

            // Caller variables are applied after the MONO_PATH reset, so a caller-supplied
            // MONO_PATH wins. Keys and values must be strings or the cast throws.
            foreach (DictionaryEntry entry in environmentVariables)
                p.StartInfo.EnvironmentVariables[(string)entry.Key] = (string)entry.Value;

            return p;
        }

        /// <summary>
        /// Order matters: handlers are attached before Start, async reads begin only after Start,
        /// and stdin is closed before waiting. A child that reads until end of input would
        /// otherwise block until the timeout.
        /// </summary>
        static Result TryExecute(
            Process process, IList input,
            TriggerInfo trigger, bool bFailOnMissing,
            int timeoutMilliseconds)
        {
            OutputAsyncReader outputReader = new OutputAsyncReader();

            try
            {
                process.OutputDataReceived += new DataReceivedEventHandler(outputReader.OnOutputReceived);
                process.ErrorDataReceived += new DataReceivedEventHandler(outputReader.OnErrorReceived);

                try
                {
                    process.Start();
                }
                catch (System.Exception ex)
                {
                    string msgStartException = Localization.GetCorrectExceptionMessage(ex.Message);
                    
                    NetProcessLogging.LogExceptionFormat(
                        ex, "Error executing trigger {0} ({1}): {2}",
                        trigger.Name, trigger.Path, msgStartException);

                    // Example: with bFailOnMissing false, a Win32Exception (raised when the
                    // executable cannot be started) is logged and reported as DidNotRun; any other
                    // exception type still throws.
                    if (!ShouldThrow(ex, bFailOnMissing))
                    {
                        NetProcessLogging.LogTriggerExecutionSkipped(
                            process.StartInfo.FileName, process.StartInfo.Arguments);

                        return Result.DidNotRun();
                    }

                    throw new CmException(ERROR_TRIGGER_CM_EXCEPTION,
                        trigger.EventType.ToString(),
                        trigger.Type.ToString(), trigger.Name, msgStartException);
                }
                
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                TryWriteInput(process, input);

                // Closing stdin signals end of input to the child; it is skipped if the child
                // already exited, since the pipe may be gone.
                if (!process.HasExited)
                    TryCloseStdInput(process);

                // The child is killed and an error thrown once the timeout elapses; with -1,
                // WaitForExit waits without limit.
                if (!process.WaitForExit(timeoutMilliseconds))
                {
                    process.Kill();

                    mLog.ErrorFormat(
                        "Trigger timed out {0}-{1} {2} after {3} ms.",
                        trigger.EventType.ToString(),
                        trigger.Type.ToString(),
                        trigger.Name, timeoutMilliseconds);

                    throw new CmException(ERROR_TRIGGER_CM_EXCEPTION,
                        trigger.EventType.ToString(),
                        trigger.Type.ToString(),
                        trigger.Name,
                        string.Format("Timeout after {0} ms", timeoutMilliseconds));
                }

                if (process.HasExited)
                {
                    // cancel so it doesn't reset the output reader async event but wait while processing it
                    process.CancelOutputRead();
                    process.CancelErrorRead();

                    // After exit, the reader waits up to one second for the null-data event that
                    // marks the end of stdout, so late lines are not lost.
                    outputReader.Wait(1000);
                }
                else
                {
                    // if the process hasn't finished we should check the async output event
                    outputReader.Wait(timeoutMilliseconds);
                }

                string output;
                // Fails only if a handler hit an exception while buffering output; the partial
                // output is discarded in that case.
                if (!outputReader.TryBuildOutput(out output))
                    throw new CmException(ERROR_TRIGGER_CM_EXCEPTION,
                        trigger.EventType.ToString(),
                        trigger.Type.ToString(),
                        trigger.Name,
                        "Unable to read triggered process output");

                // Standard error is read to keep the pipe from filling, but only standard output
                // ends up in the result.
                return Result.Finished(process.ExitCode, output);
            }
            finally
            {
                // New delegate instances compare equal to the ones added, so these lines detach
                // the handlers before the reader's event is closed.
                process.OutputDataReceived -= new DataReceivedEventHandler(outputReader.OnOutputReceived);
                process.ErrorDataReceived -= new DataReceivedEventHandler(outputReader.OnErrorReceived);

                outputReader.Close();
            }
        }

        /// <summary>
        /// bFailOnMissing true makes every start failure throw; false tolerates only
        /// Win32Exception.
        /// </summary>
        static bool ShouldThrow(System.Exception ex, bool bFailOnMissing)
        {
            if (bFailOnMissing)
                return true;

            return !(ex is Win32Exception);
        }

        /// <summary>
        /// Write errors, for example from a child that exited early, are logged but do not stop the
        /// wait for exit.
        /// </summary>
        static void TryWriteInput(Process p, IList input)
        {
            try
            {
                WriteInput(p, input);
            }
            catch (System.Exception ex)
            {
                NetProcessLogging.LogException(ex,
                    "Error writing input to trigger process");
            }
        }

        static void WriteInput(Process p, IList input)
        {
            // With no input the child still gets one empty line, so at least one line terminator
            // is always written.
            if (input == null || input.Count == 0)
            {
                p.StandardInput.WriteLine();
                return;
            }

            foreach (string line in input)
                p.StandardInput.WriteLine(line);
        }

        static void TryCloseStdInput(Process p)
        {
            try
            {
                p.StandardInput.Flush();
                p.StandardInput.Close();
            }
            catch (System.Exception ex)
            {
                NetProcessLogging.LogException(ex,
                    "Error closing standard input");
            }
        }

        static void TryCloseProcess(Process p)
        {
            try
            {
                p.Close();
            }
            catch (System.Exception ex)
            {
                NetProcessLogging.LogException(ex,
                    "Error closing the trigger process");
            }
        }

        /// <summary>
        /// Shared logger for TryExecute and NetProcessLogging.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("Trigger");

        /// <summary>
        /// Outcome of a run: DidNotRun gives ProcessRan false, ExitCode -1 and empty output;
        /// Finished carries the real exit code and captured stdout.
        /// </summary>
        public class Result
        {
            public readonly bool ProcessRan;
            public readonly int ExitCode;
            public readonly string Output;

            public static Result DidNotRun()
            {
                return new Result(false, -1, string.Empty);
            }

            public static Result Finished(int exitCode, string output)
            {
                return new Result(true, exitCode, output);
            }

            Result(bool processRan, int exitCode, string output)
            {
                ProcessRan = processRan;
                ExitCode = exitCode;
                Output = output;
            }
        }

        /// <summary>
        /// Buffers stdout lines from the async callbacks and signals completion through an
        /// AutoResetEvent when the stream ends. One failure sets mbFailed for good: later lines are
        /// ignored, Wait returns at once and TryBuildOutput reports failure.
        /// </summary>
        class OutputAsyncReader
        {
            internal void OnOutputReceived(object sender, DataReceivedEventArgs args)
            {
                if (mbFailed)
                    return;

                try
                {
                    if (args.Data == null)
                    {
                        // as the process doesn't send OutputDataReceived events
                        // when it exits we need to handle this case as well by
                        // detecting a null or empty data string.

                        mOutputReadEvent.Set();
                        return;
                    }

                    if (mOutputBuilder == null)
                        return;

                    mOutputBuilder.AppendLine(args.Data);
                }
                catch (System.Exception ex)
                {
                    // The builder is dropped so that no partial output can be returned after a
                    // failure.
                    mbFailed = true;
                    NetProcessLogging.LogException(ex,
                        "Failed receiving output from triggered process");

                    mOutputBuilder = null;
                }
            }

            internal void OnErrorReceived(object sender, DataReceivedEventArgs args)
            {
            }

            internal void Wait(int timeout)
            {
                if (mbFailed)
                    return;

                mOutputReadEvent.WaitOne(timeout);
            }

            internal bool TryBuildOutput(out string output)
            {
                if (mbFailed)
                {
                    output = null;
                    return false;
                }

                output = mOutputBuilder.ToString();
                return true;
            }

            /// <summary>
            /// Called from TryExecute's finally after the handlers are detached; the reader is not
            /// reusable afterwards.
            /// </summary>
            public void Close()
            {
                mOutputReadEvent.Close();
                mOutputReadEvent = null;
            }

            bool mbFailed = false;
            StringBuilder mOutputBuilder = new StringBuilder();
            AutoResetEvent mOutputReadEvent = new AutoResetEvent(false);
        }

        private static class NetProcessLogging
        {
            internal static void LogTriggerExecutionSkipped(
                string executable,
                string arguments)
            {
                // A null argument string is logged as empty so the printed command line stays
                // readable.
                mLog.WarnFormat(
                    "Trigger execution failed (most probably because the executable could not be found), " +
                    "but the error won't be propagated. Command line to manually run the process:" +
                    "{0}{1} {2}",
                    System.Environment.NewLine,
                    executable,
                    arguments == null ? string.Empty : arguments);
            }

            internal static void LogExceptionFormat(
                System.Exception ex,
                string message,
                params object[] args)
            {
                string msgToLog = string.Format(message, args);

                LogException(ex, msgToLog);
            }

            /// <summary>
            /// The message goes at error level and the stack trace only at debug level.
            /// </summary>
            internal static void LogException(
                System.Exception ex,
                string message)
            {
                mLog.ErrorFormat("{0}: {1}", message, ex.Message);
                mLog.DebugFormat("StackTrace:{0}{1}",
                    System.Environment.NewLine,
                    ex.StackTrace);
            }
        }
    }
}
