/*
 * Tests the parsing and sheet-building rules directly, below the batch jobs. Each input is written
 * to its own temp file, which ParseFile2Segments or Parser.Parse then reads. The last test builds
 * a sheet by hand and checks the exact CSV that DxExcelFile writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Calvirix.Edi.Bin;
using Calvirix.Hipaa.Data;
using Calvirix.Hipaa.App.Def;
using Calvirix.Hipaa.App.DxExcel;
using Calvirix.Hipaa.App.Hipaa2ExcelBatchWF.Alvatra;

namespace Hipaa2ExcelBatchWF.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the ISA header, the envelopes, and how a set becomes rows.
    /// </summary>
    public class RuleTests
    {
        static string Write(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void IsaHeaderRules()
        {
            // An ISA with nothing after it is rejected before any of its fields are checked.
            Exception ex = Assert.ThrowsAny<Exception>(() => new ParseFile2Segments(Write(X12.Isa)));
            Assert.Equal("Input file is too small.", ex.Message);

            // One space moves from the sender to the receiver, so the header keeps its length and
            // only the sender ID length is wrong.
            string shortSender = X12.Isa.Replace("SENDER         ", "SENDER        ").Replace("RECEIVER       ", "RECEIVER        ");
            ex = Assert.ThrowsAny<Exception>(() => new ParseFile2Segments(Write(X12.Interchange("HP", X12.Payment("CHK1", "A")).Replace(X12.Isa, shortSender))));
            Assert.Equal("Invalid ISA segment, Sender Interchange ID has incorrect length:14", ex.Message);

            // A line break inside the ISA marks the file as blocked. The delimiters are still
            // found, and the segment comes back without the break, equal to the first 105
            // characters of X12.Isa.
            string wrapped = X12.Interchange("HP", X12.Payment("CHK1", "A")).Replace("*ZZ*RECEIVER", "*ZZ\r\n*RECEIVER");
            ParseFile2Segments segments = new ParseFile2Segments(Write(wrapped));
            Assert.True(segments.BlockedFile);
            Assert.Equal('*', segments.DeDelimiter);
            Assert.Equal('~', segments.SegmentDelimiter);
            Assert.Equal(X12.Isa.Substring(0, 105), segments.Segments[0]);
            Assert.StartsWith("GS*HP*", segments.Segments[1]);
        }

        [Fact]
        public void EnvelopeRules()
        {
            CEdiFile edi;
            Assert.Null(Parser.Parse(Write(X12.Interchange("HP", X12.Payment("CHK1", "A"), X12.Payment("CHK2", "B"))), out edi));
            Assert.Equal("835", edi.TransactionSetType);
            Assert.Equal(2, edi.TransactionSets.Count);
            // The second set's single claim B adds one CLP between the payment's own segments.
            Assert.Equal(new[] { "ST", "BPR", "TRN", "CLP", "SE" }, edi.TransactionSets[1].Select(s => s[0]));

            string outside = X12.Interchange("HP", "BPR*I*100*C~\n" + X12.Payment("CHK1", "A"));
            // A segment between GS and ST belongs to no set. Its position is 3, counting ISA as 1.
            Assert.Equal("Segment BPR at position 3 is out of place.", Parser.Parse(Write(outside), out edi));

            string mixed = X12.Interchange("HP", X12.Payment("CHK1", "A")) + X12.Interchange("FA", "ST*999*0001~\nSE*2*0001~\n");
            // A file may hold several interchanges, but their group types must all match.
            Assert.Equal("All functional groups in the file must have the same type.", Parser.Parse(Write(mixed), out edi));
        }

        [Fact]
        public void SetsBecomeRows()
        {
            Func<string[], List<string[]>> set = segments => segments.Select(s => s.Split('*')).ToList();
            HipaaSheet sheet = new HipaaSheet { Name = "835" };
            // The second N1 comes after CLP, so it gets its own columns, named N1#2.
            sheet.Add(set(new[] { "ST*835", "N1*PR*P,\"Q\"", "CLP*A", "N1*PE*X", "SE*5" }), "CLP", true);
            // This set has no CLP yet still gives a row. BPR-01 is new, so it is added as the last
            // column and the columns before it stay empty.
            sheet.Add(set(new[] { "ST*835", "BPR*I", "SE*3" }), "CLP", true);
            HipaaBook book = new HipaaBook();
            book.Sheets.Add(sheet);

            string file = Path.GetTempFileName();
            new DxExcelFile().Write(book, file, ExcelOutputFormat.Csv);
            string expected = "N1-01,N1-02,CLP-01,N1#2-01,N1#2-02,BPR-01\nPR,\"P,\"\"Q\"\"\",A,PE,X,\n,,,,,I\n";
            // Line endings are normalised because AppendLine uses the platform newline.
            Assert.Equal(expected, File.ReadAllText(file).Replace("\r\n", "\n"));
        }
    }
}
