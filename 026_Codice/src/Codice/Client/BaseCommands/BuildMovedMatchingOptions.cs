using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal static class BuildMovedMatchingOptions
    {
        /// <summary>
        /// Text files match across extensions unless --txtsameext is given; binary files must share
        /// an extension unless --binanyext is given.
        /// </summary>
        internal static MovedMatchingOptions FromCla(CommandLineArguments cla)
        {
            return new MovedMatchingOptions()
            {
                AllowedChangesPerUnit = GetAllowedChangesPerUnit(cla),
                bTxtMatchingOnlySameExtension = cla["--txtsameext"] != null,
                bBinMatchingOnlySameExtension = cla["--binanyext"] == null,
            };
        }

        internal static MovedMatchingOptions ForIncomingChanges()
        {
            return new MovedMatchingOptions()
            {
                AllowedChangesPerUnit = DEFAULT_PERUNIT_OF_CHANGES,
                bBinMatchingOnlySameExtension = true,
                //in incoming changes we report also local changes made to
                //diverged branches, so matching txt files by contents
                //only represents a problem like when a file is renamed and another
                //file takes it's place and gets modified, we'll see the moved file
                //and the added and modified (and not having the same ext) file
                bTxtMatchingOnlySameExtension = false,
            };
        }

        /// <summary>
        /// -p takes precedence over --percentofsimilarity. The value is a whole similarity
        /// percentage from 1 to 100 and becomes the allowed share of change: 80 gives 0.2, 100
        /// gives 0.
        /// </summary>
        static double GetAllowedChangesPerUnit(CommandLineArguments cla)
        {
            string strAllowedChangesPerUnit = 
                (cla["-p"] == null) ? cla["--percentofsimilarity"] : cla["-p"];

            if (strAllowedChangesPerUnit == null)
                return DEFAULT_PERUNIT_OF_CHANGES;

            int percentagePerUnit = -1;
            try
            {
                // A non-integer such as "80.5" or "abc" is reported as a wrong percent value, like
                // an out-of-range one.
                percentagePerUnit = int.Parse(strAllowedChangesPerUnit);
            }
            catch
            {
                throw new CmClientException("WRONG_PERCENT_VALUE",
                    strAllowedChangesPerUnit);
            }

            if (percentagePerUnit <= 0 || percentagePerUnit > 100)
                throw new CmClientException("WRONG_PERCENT_VALUE",
                    strAllowedChangesPerUnit);

            // The subtraction is done in decimal, so the result is the exact two-place fraction
            // before conversion to double.
            return (double)((100.0m - percentagePerUnit)
                / 100.0m);
        }

        /// <summary>
        /// 0.2 allowed change, the same as asking for 80 percent similarity.
        /// </summary>
        const double DEFAULT_PERUNIT_OF_CHANGES = 0.2d;
    }
}
