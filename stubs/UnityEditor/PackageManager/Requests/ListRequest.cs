// Stand-in for the package manager's asynchronous list request: IsCompleted turns true once Result is ready.
using System.Threading.Tasks;

namespace UnityEditor.PackageManager.Requests
{
    public class ListRequest
    {
        private readonly Task<PackageCollection> m_Task;

        internal ListRequest(Task<PackageCollection> task)
        {
            m_Task = task;
        }

        public bool IsCompleted
        {
            get { return m_Task.IsCompleted; }
        }

        public PackageCollection Result
        {
            get { return m_Task.IsCompleted ? m_Task.Result : null; }
        }
    }
}
