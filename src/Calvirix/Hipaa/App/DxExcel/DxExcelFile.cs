/*
 * Turns a HipaaBook into a spreadsheet file, either one xlsx workbook or one CSV text, and can
 * also give each sheet its own workbook. Both formats take their rows from Lines, which lays out
 * every row in the sheet's column order, so CSV fields and worksheet cells match column for
 * column. WriteMultipleExcelFiles wraps each sheet in a one-sheet book and passes it back through
 * Write as xlsx.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Calvirix.Util;
using Calvirix.Hipaa.App.Def;

namespace Calvirix.Hipaa.App.DxExcel
{
    public class DxExcelFile : IExcel
    {
        /// <summary>
        /// Xlsx has a worksheet for each sheet; CSV has the sheets one after another. Every value
        /// is written as text.
        /// </summary>
        public void Write(HipaaBook book, string outfile, ExcelOutputFormat format)
        {
            // The CSV is built whole in memory and written at once. Sheets follow each other with
            // no separator, so a later sheet's header row, when it has one, appears partway
            // through the file.
            if (format == ExcelOutputFormat.Csv)
            {
                StringBuilder sb = new StringBuilder();
                foreach (HipaaSheet sheet in book.Sheets)
                    foreach (string[] line in Lines(sheet))
                        sb.AppendLine(string.Join(",", line.Select(CsvField)));
                File.WriteAllText(outfile, sb.ToString());
                return;
            }

            using (XLWorkbook workbook = new XLWorkbook())
            {
                foreach (HipaaSheet sheet in book.Sheets)
                {
                    IXLWorksheet worksheet = workbook.Worksheets.Add(sheet.Name);
                    // Worksheet rows start at 1, so row 1 holds the header when the sheet has one.
                    int r = 1;
                    foreach (string[] line in Lines(sheet))
                    {
                        // Empty strings are skipped, which leaves those cells blank rather than
                        // holding empty text. The column index gets one added because ClosedXML
                        // columns start at 1.
                        for (int c = 0; c < line.Length; c++)
                            if (line[c].Length > 0)
                                worksheet.Cell(r, c + 1).Value = line[c];
                        r++;
                    }
                }
                // The work file's name has no .xlsx extension, so save through a stream.
                using (FileStream stream = File.Create(outfile))
                    workbook.SaveAs(stream);
            }
        }

        public List<string> WriteMultipleExcelFiles(HipaaBook book, string outfile)
        {
            List<string> files = new List<string>();
            // i counts from 1, so the first file gets number 1 from DiskIO.NthFileName, while the
            // sheet itself sits at index i - 1.
            for (int i = 1; i <= book.Sheets.Count; i++)
            {
                HipaaBook one = new HipaaBook();
                one.Sheets.Add(book.Sheets[i - 1]);
                string file = DiskIO.NthFileName(outfile, i);
                // Always xlsx, whatever format the caller uses elsewhere.
                Write(one, file, ExcelOutputFormat.ExcelXlsx);
                files.Add(file);
            }
            return files;
        }

        /// <summary>
        /// The column names first when Header, then each row's values in column order.
        /// </summary>
        static IEnumerable<string[]> Lines(HipaaSheet sheet)
        {
            if (sheet.Header)
                yield return sheet.Columns.ToArray();
            foreach (Dictionary<string, string> row in sheet.Rows)
                yield return sheet.Columns.Select(column => row.ContainsKey(column) ? row[column] : "").ToArray();
        }

        static string CsvField(string value)
        {
            // A field is quoted only when it holds a comma, a quote or a line break, and any inner
            // quotes are doubled, so P,"Q" becomes "P,""Q""".
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
