/*
 * Declares parsing one text line into a RuleValuePair.
 */
namespace Codice.Client.BaseCommands
{
    public interface IPathValueLineParser
    {
        RuleValuePair ParseLine(string line);
    }
}
