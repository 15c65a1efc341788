using System;
using Unity.Jobs.LowLevel.Unsafe;

// The names of the engine's job runtime that the command line looks for: the compile attribute, a job interface with
// its producer, the job utility delegates and the callback attributes. The assembly is named Unity.Runtime for that.
namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.All)]
    public class BurstCompileAttribute : Attribute
    {
        public string[] Options { get; set; }
    }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class JobProducerTypeAttribute : Attribute
    {
        public JobProducerTypeAttribute(Type producerType)
        {
            ProducerType = producerType;
        }

        public Type ProducerType { get; }
    }

    public struct JobRanges
    {
        public int Begin;
        public int End;
    }

    public static class JobsUtility
    {
        public delegate void ManagedJobExecuteDelegate(IntPtr data, IntPtr additionalData, IntPtr rangePatchData, IntPtr ranges, int jobIndex);

        public delegate void ManagedJobMarshalDelegate(IntPtr dst, IntPtr src);
    }
}

namespace Unity.Jobs
{
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
    }

    [JobProducerType(typeof(IJobExtensions.JobStruct<>))]
    public interface IJob
    {
        void Execute();
    }

    public static class IJobExtensions
    {
        public struct JobStruct<T> where T : struct, IJob
        {
            public T JobData;

            public static void Execute(ref JobStruct<T> jobStruct, IntPtr additionalPtr, IntPtr bufferRangePatchData, ref JobRanges ranges, int jobIndex)
            {
                jobStruct.JobData.Execute();
            }
        }
    }
}

public sealed class NativePInvokeCallbackAttribute : Attribute
{
}
