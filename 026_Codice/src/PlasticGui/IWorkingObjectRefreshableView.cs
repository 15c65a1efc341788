/*
 * Contract for views that refresh from a given WorkingObjectInfo.
 */
namespace PlasticGui
{
    public interface IWorkingObjectRefreshableView
    {
        void Refresh(WorkingObjectInfo workingObjectInfo);
    }
}
