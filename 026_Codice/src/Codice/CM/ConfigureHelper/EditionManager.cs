/*
 * Keeps a process-wide bit set of allowed edition capabilities. Get creates the single instance
 * lazily with a fixed set of flags switched on; DisableCapability then narrows it and
 * CheckCapability queries it. FixCapabilities restores that full set, undoing every earlier
 * disable, and the constructor runs it once.
 */
namespace Codice.CM.ConfigureHelper
{
    /// <summary>
    /// The manager works equal to the mjConfigurationData in mjc++ sources.
    /// The EditionManager works with other components developed in .net. This manager will
    /// respect the license changes of those components.
    /// </summary>
    public class EditionManager
    {
        private EditionManager()
        {
            FixCapabilities();
        }

        public void FixCapabilities()
        {
            mAllowedCapabilities =
                EnumEditionCapabilities.OtherOS |
                EnumEditionCapabilities.Selector |
                EnumEditionCapabilities.UnlimitedUsers |
                EnumEditionCapabilities.Extensions |
                EnumEditionCapabilities.Permissions |
                EnumEditionCapabilities.MainBranches |
                EnumEditionCapabilities.FirebirdEmbedded |
                EnumEditionCapabilities.FirebirdNotEmbedded |
                EnumEditionCapabilities.Postgresql |
                EnumEditionCapabilities.SqlLite |
                EnumEditionCapabilities.SqlServer |
                EnumEditionCapabilities.Replication |
                EnumEditionCapabilities.MySql;
        }

        public static EditionManager Get()
        {
            if (mInstance == null)
            {
                mInstance = new EditionManager();
            }

            return mInstance;
        }

        public void DisableCapability(EnumEditionCapabilities capability)
        {
            // Clears only the given bits; disabling a flag already off changes nothing.
            mAllowedCapabilities = mAllowedCapabilities & (~capability);
        }

        public bool CheckCapability(EnumEditionCapabilities capability)
        {
            // Every bit asked for must be set: SqlServer|MySql gives false once MySql alone is
            // disabled.
            return (mAllowedCapabilities & capability) == capability;
        }

        private EnumEditionCapabilities mAllowedCapabilities;

        private static EditionManager mInstance = null;
    }
}
