/*
 * A table that can narrow the rows it shows by applying a Filter.
 */
namespace PlasticGui
{
    public interface IFilterableTable
    {
        void ApplyFilter(Filter filter);
    }
}
