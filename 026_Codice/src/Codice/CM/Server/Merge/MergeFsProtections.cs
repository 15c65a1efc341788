/*
 * Merges three-way permission bit flags: equal source and destination values pass through;
 * otherwise a bit survives if both sides have it, or if one side added it over base.
 */
namespace Codice.CM.Server.Merge
{
    public static class MergeFsProtections
    {
        public static int Merge(int baseItemFsProtection, int srcItemFsProtection, int dstItemFsProtection)
        {
            if (srcItemFsProtection == dstItemFsProtection)
                return dstItemFsProtection;

            return (srcItemFsProtection & dstItemFsProtection) |
                (srcItemFsProtection & ~(baseItemFsProtection & srcItemFsProtection)) |
                (dstItemFsProtection & ~(baseItemFsProtection & dstItemFsProtection));
        }
    }
}
