// Stand-in for the licence server, which is not available here. It always refuses, so every
// conversion started from the main window is refused as unlicensed.
namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF
{
    static class LicenseServer
    {
        internal static bool IsLicensed(string transactionSet)
        {
            return false;
        }
    }
}
