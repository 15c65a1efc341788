/*
 * Pairs a file extension with a comparison method; DiffDrawingInfo carries one in its
 * DiffIconsData field.
 */
namespace Codice.CM.Client.Differences.Graphic
{
    public struct DiffIconsData
    {
        public string Extension;
        public ComparisonMethodTypes ComparisonMethod;

        public DiffIconsData(string extension, ComparisonMethodTypes comparisonMethod)
        {
            Extension = extension;
            ComparisonMethod = comparisonMethod;
        }
    }
}
