/*
 * Converts one 835 input file into one or more Excel workbooks, then moves the input into the
 * processed or failed folder. processFile first rewrites the file in place when '@' is its segment
 * delimiter, and then parses it. A parse error about mixed functional group types sends the file
 * through ParseFile2Segments.SplitFile, which writes one file per interchange. Any other parse
 * error fails the file. A clean parse is exported, and the resulting workbooks are renamed after
 * the input. Every branch reports problems through mainform.writeStatus and moves the input with
 * MoveInputFilesAfterProcessing.
 */
using System.Collections.Generic;
using System.IO;

using Calvirix.Util; 
using Calvirix.Edi.Bin;

using Calvirix.Hipaa.Data;
using Calvirix.Hipaa.App.DxExcel;
using Calvirix.Hipaa.App.Hipaa835.Alvatra;

namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF.Alvatra
{
    static class Alvatra835
    {
        internal static void processFile(string infile, Main mainform)
        {
            // Deal with the @ in the file, 
            FixEmail(infile);

            CEdiFile edi;
            // Parse returns an error message, where null or empty means success; edi is only used
            // on that success path.
            string s = Parser.Parse(infile, out edi);
            if (!string.IsNullOrEmpty(s))
            {
                if (s.IndexOf("functional groups in the file must have the same type") >= 0)
                {
                    List<string> inFiles = new List<string>();
                    // This file malformed. Put all IEA in one file. split it. 
                    // Move original file out of watch folder. 
                    try
                    {
                        ParseFile2Segments seg = new ParseFile2Segments(infile);
                        // Each ISA through IEA interchange becomes its own file in the watch
                        // folder, and the original moves to the processed folder only after
                        // SplitFile has returned.
                        inFiles = seg.SplitFile(infile, BatchSettings.WatchFolder);
                        mainform.MoveInputFilesAfterProcessing(infile, BatchSettings.ProcessedFolder);
                    }
                    catch (System.Exception ex)
                    {
                        // inFiles holds paths only once SplitFile has returned, so the deletion
                        // removes split files only when the later move of the input is what
                        // failed.
                        mainform.MoveInputFilesAfterProcessing(infile, BatchSettings.FailedFolder);
                        DiskIO.DeleteFiles(inFiles);

                        mainform.writeStatus("Failed to split files:" + ex.Message);
                    }
                }
                else
                {
                    mainform.writeStatus("Input file parser error: " + s);
                    mainform.MoveInputFilesAfterProcessing(infile, BatchSettings.FailedFolder);
                    return;
                }
            }
            else
            {
                // Parsed correctly, no error. 
                string outfile = Path.Combine(BatchSettings.OutputFolder, Path.GetRandomFileName());
                // Declared outside the try so the finally block can delete the temporary workbooks
                // on every path.
                List<string> tmpFiles = new List<string>();
                try
                {
                    // Multiple excel files, each file with one page
                    tmpFiles = ExcelFile.WriteMultipleExcelFile(Export835Alvatra.Create(edi, BatchSettings.DuplicateRow), outfile);

                    try
                    {
                        string sFileName = Path.GetFileName(infile);
                        string desfile = Path.Combine(BatchSettings.OutputFolder, getExcelFile(sFileName));

                        if (tmpFiles.Count == 1)
                        {
                            DiskIO.MoveFile(tmpFiles[0], desfile);
                        }
                        else
                        {
                            // With several workbooks, i starts at 1, so the first temporary file
                            // is moved to DiskIO.NthFileName(desfile, 1) and tmpFiles is read with
                            // i - 1.
                            for (int i = 1; i <= tmpFiles.Count; i++)
                            {
                                string sFile = DiskIO.NthFileName(desfile, i);
                                DiskIO.MoveFile(tmpFiles[i - 1], sFile);
                            }
                        }
                        mainform.MoveInputFilesAfterProcessing(infile, BatchSettings.ProcessedFolder);
                    }
                    catch (System.Exception ex)
                    {
                        mainform.MoveInputFilesAfterProcessing(infile, BatchSettings.FailedFolder);

                        mainform.writeStatus("Exception while moving files:" + ex.Message);
                    }
                }
                catch (System.Exception ex)
                {
                    mainform.MoveInputFilesAfterProcessing(infile, BatchSettings.FailedFolder);

                    mainform.writeStatus("Conversion error-" + ex.Message);
                    return;
                }
                finally
                {
                    // Runs on success and on failure alike; outfile is only the base path handed
                    // to WriteMultipleExcelFile, and both deletions clear whatever is left there.
                    DiskIO.DeleteFile(outfile);
                    DiskIO.DeleteFiles(tmpFiles);
                }
            }
        }

        /// <summary>
        /// Loading the segments also validates the ISA header, so a malformed or too small file
        /// throws here, before processFile enters any of its try blocks.
        /// </summary>
        private static void FixEmail(string infile)
        {
            // New error: EDI can't be parsed because it contain @ as delimiter in RDM segment
            // SNIP says SegmentDelimiter is '~' by default. 
            // here we just fix the email format.
            ParseFile2Segments seg = new ParseFile2Segments(infile);
            seg.FixEmail(infile, infile);
        }

        private static string getExcelFile(string infile)
        {
            // For example, claims.835 gives claims.xlsx, and a name without an extension just
            // gains .xlsx.
            return Path.GetFileNameWithoutExtension(infile) + ".xlsx";
        }
    }
}
