// A small job assembly for the Jobs post-processor to work on: a job interface naming its producer, the producer,
// and one job.
using System;

namespace Jobs
{
    [AttributeUsage(AttributeTargets.Interface)]
    public class JobProducerTypeAttribute : Attribute
    {
        public JobProducerTypeAttribute(Type producerType) => ProducerType = producerType;
        public Type ProducerType { get; }
    }

    [JobProducerType(typeof(JobProducer))]
    public interface IJob
    {
        void Execute();
    }

    public static class JobProducer
    {
        public static unsafe void Execute<T>(T* jobData) where T : unmanaged, IJob => jobData->Execute();
    }

    public struct SumJob : IJob
    {
        public int A, B, Sum;
        public void Execute() => Sum = A + B;
    }
}
