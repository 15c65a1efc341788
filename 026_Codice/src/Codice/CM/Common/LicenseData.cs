using System;

namespace Codice.CM.Common
{
    /// <summary>
    /// The licence the server reports: users, kind of limit, dates, edition and feature bits.
    /// </summary>
    [Serializable]
    public class LicenseData
    {
        public int UserNumber;
        public EnumLicenseType LicenseType;
        public int Edition;
        public DateTime ExpirationDate;
        public int NumberOfDays;
        public string ClientName;
        public DateTime GenerationDate;

        /// <summary>
        /// Bits of Codice.CM.Common.Features.
        /// </summary>
        public long Features;

        /// <summary>
        /// True only when every bit of the feature is set.
        /// </summary>
        public bool IsEnabled(Codice.CM.Common.Features feature)
        {
            return (Features & (long)feature) == (long)feature;
        }
    }
}
