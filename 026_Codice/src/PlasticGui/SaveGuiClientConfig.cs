/*
 * When the comparison method changes, records it in two places, saving each: in the GUI
 * configuration as the enum's name, and in ComparisonMethodConfiguration.
 */
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

namespace PlasticGui
{
    public class SaveGuiClientConfig : IComparisonMethodListener
    {
        public void OnComparisonMethodChanged(
            ComparisonMethodTypes comparisonMethod)
        {
            PlasticGuiConfig.Get().Configuration.ComparisonMethod = comparisonMethod.ToString();
            PlasticGuiConfig.Get().Save();

            ComparisonMethodConfiguration.Save(comparisonMethod);
        }
    }
}
