using System.IO;
using System.Linq;
using Xunit;
using Calvirix.Hipaa.App.Hipaa2ExcelBatchWF;

// The settings are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hipaa2ExcelBatchWF.Tests
{
    /// <summary>
    /// Builds X12 test files, and points the settings at new folders.
    /// </summary>
    static class X12
    {
        internal const string Isa = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *261215*0100*^*00501*000000001*0*P*:~\n";

        internal static string Interchange(string groupType, params string[] sets)
        {
            return Isa + "GS*" + groupType + "*S*R*20261215*0100*1*X*005010~\n" + string.Join("", sets) + "GE*1*1~\nIEA*1*000000001~\n";
        }

        /// <summary>
        /// An 835 transaction set: one payment with a claim for each claim ID.
        /// </summary>
        internal static string Payment(string trace, params string[] claims)
        {
            return "ST*835*0001~\nBPR*I*100*C~\nTRN*1*" + trace + "*1~\n" + string.Join("", claims.Select(c => "CLP*" + c + "*1*60*50~\n")) + "SE*9*0001~\n";
        }

        internal static void UseNewFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            BatchSettings.WatchFolder = Directory.CreateDirectory(Path.Combine(root, "Watch")).FullName;
            BatchSettings.OutputFolder = Directory.CreateDirectory(Path.Combine(root, "Output")).FullName;
            BatchSettings.ProcessedFolder = Directory.CreateDirectory(Path.Combine(root, "Processed")).FullName;
            BatchSettings.FailedFolder = Directory.CreateDirectory(Path.Combine(root, "Failed")).FullName;
            BatchSettings.OutputExcelFile = true;
            BatchSettings.DuplicateRow = true;
            BatchSettings.Alvatra835 = false;
        }

        /// <summary>
        /// Writes a file into the watch folder and returns its path.
        /// </summary>
        internal static string Put(string name, string text)
        {
            string file = Path.Combine(BatchSettings.WatchFolder, name);
            File.WriteAllText(file, text);
            return file;
        }
    }
}
