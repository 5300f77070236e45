// Stand-in for Syncfusion's licence registration: it accepts no key, ever, so everything runs unlicensed.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
