// Stand-in for Syncfusion's licence validation, which no registry here serves. It can reach no
// licence service, so it refuses every key.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    public static void RegisterLicense(string licenseKey) =>
        throw new InvalidOperationException("The Syncfusion license key could not be validated: this is a stand-in for Syncfusion's licensing.");
}
