/*
 * Holds one public static package version string; the constructor does nothing.
 */
using System;

namespace Codice.CM.Common.Serialization.Replication
{
    public class PackageConst
    {
        public PackageConst()
        {
        }
        public static String PLASTIC_PACKAGE_VERSION = "PLASTICSCM-5.4.8-package";
    }
}
