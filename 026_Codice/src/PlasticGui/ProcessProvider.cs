/*
 * Hands out process objects through IProcess so tests can substitute their own. Once
 * InitForTesting stores an instance, CreateProcess returns that same object on every call until
 * CleanForTesting clears it; otherwise each call wraps a new System.Diagnostics.Process. The field
 * is static, so a test that sets it should clear it afterwards, or later callers keep getting the
 * test object.
 */
using System.Diagnostics;

namespace PlasticGui
{
    public static class ProcessProvider
    {
        public static void InitForTesting(IProcess testProcess)
        {
            mTestProcess = testProcess;
        }

        public static void CleanForTesting()
        {
            mTestProcess = null;
        }

        public static IProcess CreateProcess()
        {
            if (mTestProcess != null)
                return mTestProcess;

            return new InternalProcess();
        }

        public interface IProcess
        {
            ProcessStartInfo StartInfo { get; set; }
            System.Diagnostics.Process Process { get; }

            void Start();
        }

        /// <summary>
        /// Forwards StartInfo to the wrapped Process, so the settings assigned here are the ones
        /// Start uses.
        /// </summary>
        class InternalProcess : IProcess
        {
            public System.Diagnostics.Process Process { get; private set; }

            public ProcessStartInfo StartInfo
            {
                get
                {
                    return Process.StartInfo;
                }
                set
                {
                    Process.StartInfo = value;
                }
            }

            public InternalProcess()
            {
                Process = new System.Diagnostics.Process();
            }

            public void Start()
            {
                Process.Start();
            }
        }

        static IProcess mTestProcess;
    }
}
