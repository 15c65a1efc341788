/*
 * Supplies the license key constant through a static method kept from code stripping.
 */
using UnityEngine.Scripting;

public class VuforiaLicense
{
    const string license = "YOUR_VUFORIA_LICENSE_KEY";
    [Preserve]
    static string GetLicenseKey()
    {
        return license;
    }
}
