/*
 * Declares edition capability bits. Windows is 0, so it names the empty set and HasFlag(Windows)
 * is true for any value; the other members are single bits from 1 to 4096.
 */
using System;

namespace Codice.CM.ConfigureHelper
{
    [Flags]
    public enum EnumEditionCapabilities
    {
        Windows = 0,
        OtherOS = 1 << 0,
        Selector = 1 << 1,
        UnlimitedUsers = 1 << 2,
        Extensions = 1 << 3,
        Permissions = 1 << 4,
        MainBranches = 1 << 5,
        FirebirdEmbedded = 1 << 6,
        FirebirdNotEmbedded = 1 << 7,
        Postgresql = 1 << 8,
        SqlLite = 1 << 9,
        SqlServer = 1 << 10,
        Replication = 1 << 11,
        MySql = 1 << 12,
    }
}
