using System.Configuration;

namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF
{
    /// <summary>
    /// The appSettings of the program's config, each read once. A missing key reads as null or
    /// false.
    /// </summary>
    static class BatchSettings
    {
        internal static string WatchFolder { get; set; } = ConfigurationManager.AppSettings["WatchFolder"];

        internal static string OutputFolder { get; set; } = ConfigurationManager.AppSettings["OutputFolder"];

        internal static string ProcessedFolder { get; set; } = ConfigurationManager.AppSettings["ProcessedFolder"];

        internal static string FailedFolder { get; set; } = ConfigurationManager.AppSettings["FailedFolder"];

        /// <summary>
        /// True writes xlsx, false CSV.
        /// </summary>
        internal static bool OutputExcelFile { get; set; } = Flag("OutputExcelFile");

        /// <summary>
        /// True puts a transaction set's header values on every row, false on its first row only.
        /// </summary>
        internal static bool DuplicateRow { get; set; } = Flag("DuplicateRow");

        internal static bool Alvatra835 { get; set; } = Flag("Alvatra835");

        static bool Flag(string key)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }
    }
}
