using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Tells which end-of-line conversion applies to a file: the automatic conversion set in the
    /// client configuration.
    /// </summary>
    public class EolConversionFilter
    {
        public static EolConversionFilter Build()
        {
            return new EolConversionFilter(ClientConfig.Get().GetAutoEolConversion());
        }

        internal EolConversionFilter(EolConversion conversion)
        {
            mConversion = conversion;
        }

        public EolConversion GetEolConversionForExtension(string path)
        {
            return mConversion;
        }

        readonly EolConversion mConversion;
    }
}
