/*
 * Runs each batch job end to end against real files in the batch folders and reads the results
 * back. Input is built with X12 and dropped into the watch folder by X12.Put. Results are checked
 * in the output, processed and failed folders, with workbooks opened through ClosedXML and CSV
 * split on commas. Main is created only where a job needs the window for status lines or file
 * moves.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;
using Calvirix.Hipaa.App.Hipaa2ExcelBatchWF;
using Calvirix.Hipaa.App.Hipaa2ExcelBatchWF.Alvatra;

namespace Hipaa2ExcelBatchWF.Tests
{
    /// <summary>
    /// One test a job, through the code the program runs. All but the first begin behind the
    /// licence check: they pass the licence flags as licensed.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this runs before each one.
        /// </summary>
        public JobTests()
        {
            X12.UseNewFolders();
        }

        static string Output(string name)
        {
            return Path.Combine(BatchSettings.OutputFolder, name);
        }

        [Fact]
        public void MainWindowPassRefusesUnlicensedFile()
        {
            // Goes through the window's real licence check, so these assertions hold only where
            // 835 is not licensed.
            X12.Put("remit.835", X12.Interchange("HP", X12.Payment("CHK1", "A")));
            using (Main main = new Main())
            {
                main.ProcessWatchFolder();
                Assert.True(File.Exists(Path.Combine(BatchSettings.FailedFolder, "remit.835")));
                Assert.Contains("The 835 conversion is not licensed.", main.txtStatus.Text);
            }
        }

        [Fact]
        public void ConvertsToXlsx()
        {
            string file = X12.Put("remit.835", X12.Interchange("HP", X12.Payment("CHK1", "00123", "B")));
            Assert.Null(ConvertFile.Do1File(file, true, true, true));

            using (XLWorkbook workbook = new XLWorkbook(Output("remit.xlsx")))
            {
                IXLWorksheet sheet = workbook.Worksheet("835");
                // Columns are found by their header text rather than by position. Row 1 is the
                // header, and each claim makes one row.
                int column = sheet.Row(1).CellsUsed().First(c => c.GetString() == "CLP-01").Address.ColumnNumber;
                // The leading zeros survive because every value is written as text.
                Assert.Equal("00123", sheet.Cell(2, column).GetString());
                Assert.Equal("B", sheet.Cell(3, column).GetString());
                // Two claims give two data rows, so row 4 is blank.
                Assert.True(sheet.Cell(4, column).IsEmpty());
            }
            Assert.True(File.Exists(Path.Combine(BatchSettings.ProcessedFolder, "remit.835")));
        }

        [Fact]
        public void ConvertsToCsvWithAndWithoutDuplicateRows()
        {
            BatchSettings.OutputExcelFile = false;
            foreach (bool duplicateRow in new[] { true, false })
            {
                BatchSettings.DuplicateRow = duplicateRow;
                // The file is put again on each round because the round before moved it to the
                // processed folder.
                string file = X12.Put("remit.835", X12.Interchange("HP", X12.Payment("CHK1", "A", "B")));
                Assert.Null(ConvertFile.Do1File(file, true, true, true));

                // Splitting on commas is enough here, since none of these values needs quoting.
                string[][] lines = File.ReadAllLines(Output("remit.csv")).Select(l => l.Split(',')).ToArray();
                int column = System.Array.IndexOf(lines[0], "BPR-02");
                Assert.Equal(3, lines.Length);
                Assert.Equal("100", lines[1][column]);
                // The second claim's row repeats the payment's BPR-02 only when DuplicateRow is
                // on; otherwise that field is left empty.
                Assert.Equal(duplicateRow ? "100" : "", lines[2][column]);
            }
        }

        [Fact]
        public void FailedFileGoesToFailedFolder()
        {
            // The set has no SE, so parsing stops at the unclosed ST, which is at position 3
            // counting ISA as 1.
            string file = X12.Put("short.835", X12.Isa + "GS*HP*S*R*20261215*0100*1*X*005010~\nST*835*0001~\nBPR*I*100*C~\n");
            Assert.Equal("Segment ST at position 3 is not closed.", ConvertFile.Do1File(file, true, true, true));

            string text = X12.Interchange("BE", "ST*834*0001~\nINS*Y*18~\nSE*3*0001~\n");
            file = X12.Put("members.834", text);
            // The 834 flag is passed as false to reach the licence refusal.
            Assert.Equal("The 834 conversion is not licensed.", ConvertFile.Do1File(file, false, true, true));

            Assert.Equal(new[] { "members.834", "short.835" }, Directory.GetFiles(BatchSettings.FailedFolder).Select(Path.GetFileName).OrderBy(n => n));
            // Neither failure leaves anything in the output folder.
            Assert.Empty(Directory.GetFiles(BatchSettings.OutputFolder));
        }

        [Fact]
        public void AlvatraWritesOneWorkbookPerPayment()
        {
            string file = X12.Put("remit.835", X12.Interchange("HP", X12.Payment("CHK1", "A"), X12.Payment("CHK2", "B")));
            using (Main main = new Main())
                Alvatra835.processFile(file, main);

            foreach (int n in new[] { 1, 2 })
                using (XLWorkbook workbook = new XLWorkbook(Output("remit_" + n + ".xlsx")))
                    Assert.Equal("CHK" + n, workbook.Worksheets.Single().Name);
            Assert.True(File.Exists(Path.Combine(BatchSettings.ProcessedFolder, "remit.835")));
        }

        [Fact]
        public void AlvatraSplitsGroupsOfDifferentTypes()
        {
            string ack = "ST*999*0001~\nAK1*HP*1*005010X221A1~\nAK9*A*1*1*1~\nSE*4*0001~\n";
            string file = X12.Put("mixed.835", X12.Interchange("HP", X12.Payment("CHK1", "A")) + X12.Interchange("FA", ack));
            using (Main main = new Main())
                Alvatra835.processFile(file, main);

            // Interchanges with different group types are not converted. They are split back into
            // the watch folder, one numbered file each, to be picked up by a later pass.
            Assert.Equal(new[] { "mixed_1.835", "mixed_2.835" }, Directory.GetFiles(BatchSettings.WatchFolder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("ST*999*0001~", File.ReadAllText(Path.Combine(BatchSettings.WatchFolder, "mixed_2.835")));
            Assert.True(File.Exists(Path.Combine(BatchSettings.ProcessedFolder, "mixed.835")));
        }

        [Fact]
        public void AlvatraRepairsEmailWithAtTerminator()
        {
            string payment = "ST*835*0001~\nBPR*I*100*C~\nTRN*1*CHK1*1~\nN1*PR*PAYER~\nRDM*EM*john@example.com~\nLX*1~\nCLP*A*1*60*50~\nSE*8*0001~\n";
            // Every ~ becomes @, so the segment terminator is the same character as the one inside
            // the e-mail address.
            string file = X12.Put("remit.835", X12.Interchange("HP", payment).Replace('~', '@'));
            using (Main main = new Main())
                Alvatra835.processFile(file, main);

            using (XLWorkbook workbook = new XLWorkbook(Output("remit.xlsx")))
            {
                IXLWorksheet sheet = workbook.Worksheet("CHK1");
                int column = sheet.Row(1).CellsUsed().First(c => c.GetString() == "RDM-02").Address.ColumnNumber;
                // The @ inside the value comes out as -at- instead of ending the segment.
                Assert.Equal("john-at-example.com", sheet.Cell(2, column).GetString());
            }
        }
    }
}
