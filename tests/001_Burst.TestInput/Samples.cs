/*
 * Input for the command line tests: static arithmetic methods, some marked for compilation with or
 * without options and one calling a native import, plus a job whose generated getters return empty
 * values until patching rewrites them.
 */
using System;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Jobs;

namespace Sample
{
    [BurstCompile]
    public static class MathFunctions
    {
        [DllImport("native")]
        private static extern int NativeScale(int value);

        [BurstCompile(Options = new[] { "--float-mode=Fast" })]
        public static int Add(int a, int b) => a + b;

        [BurstCompile]
        public static int Scaled(int a) => NativeScale(a);

        /// <summary>
        /// Half has no compile attribute, so it is listed when the whole type is named but left out
        /// of root assembly runs.
        /// </summary>
        public static float Half(float x) => x / 2;
    }

    [BurstCompile]
    public struct CountJob : IJob
    {
        public int Count;
        public bool Done;

        public void Execute()
        {
            Count++;
            Done = true;
        }

        // What the job system's code generator adds to each job, and patching fills in.
        public Delegate GetExecuteMethod_Gen() => null;

        public int GetUnmanagedJobSize_Gen() => -1;

        public Delegate GetMarshalToBurstMethod_Gen() => null;

        public Delegate GetMarshalFromBurstMethod_Gen() => null;
    }
}
