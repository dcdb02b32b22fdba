/*
 * Converts one input file into an Excel or CSV file in the output folder, then files the input
 * away by outcome. Do1File builds a HipaaBook, writes it through ExcelFile to a randomly named
 * work file, and renames that to the final output name. Afterwards the input goes to the processed
 * folder when no status text was set, or to the failed folder otherwise.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Calvirix.Util;
using Calvirix.Hipaa.Data;
using Calvirix.Hipaa.App.Def;
using Calvirix.Hipaa.App.HipaaExport;
using Calvirix.Hipaa.App.DxExcel;

namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF
{
    static class ConvertFile
    {
        /// <summary>
        /// Returns null on success, otherwise a status message; exceptions raised inside are caught
        /// and turned into that message rather than passed to the caller.
        /// </summary>
        internal static string Do1File(string infile, bool H834Licensed, bool H835Licensed, bool H837Licensed)
        {
            string status = null;
            // do it

            try
            {
                HipaaBook book = Calvirix.Hipaa.App.HipaaExport.Convert.Execute (infile, true, BatchSettings.DuplicateRow, H834Licensed, H835Licensed, H837Licensed, false);

                // write to work file
                string workFile = Path.Combine(BatchSettings.OutputFolder, Path.GetRandomFileName());
                // The random work name means a partial write never carries the final name; this
                // finally deletes the work file whenever the move did not happen, including after
                // a goto jumps out.
                try
                {

                    #region do convert
                    
                    try
                    {
                        ExcelFile.Write (book, workFile, BatchSettings.OutputExcelFile);
                    }
                    catch (Exception ex)
                    {
                        status = "Conversion error: " + ex.Message;
                        // Leaving through goto still runs the inner finally, so the work file is
                        // removed before the outer finally sends the input to the failed folder.
                        goto exit;
                    }
                    #endregion

                    // move work file to output folder
                    try
                    {
                        string filename = System.IO.Path.GetFileName(infile);
                        string output = System.IO.Path.Combine(BatchSettings.OutputFolder, outputFileName(filename));
                        Calvirix.Util.DiskIO.MoveFile(workFile, output);
                    }
                    catch (Exception ex)
                    {
                        status = "Error while moving files:" + ex.Message;
                        goto exit;
                    }

                }
                finally
                {
                    if (File.Exists(workFile)) File.Delete(workFile);
                }

                exit: ;
            }
            catch (Exception ex)
            {
                // Errors from Convert.Execute or from deleting the work file end up here.
                status = ex.Message;
            }
            finally
            {
                // move input file to either processed or failed
                if (String.IsNullOrEmpty(status))
                    MoveInputFilesAfterProcessing(infile, BatchSettings.ProcessedFolder);
                else
                    MoveInputFilesAfterProcessing(infile, BatchSettings.FailedFolder);
            }
            return status;
        }

        /// <summary>
        /// Any exception from the move is swallowed, so a file that cannot be moved stays where it
        /// is and the caller's status is unchanged.
        /// </summary>
        static void MoveInputFilesAfterProcessing(string infile, string folder)
        {
            // move input file to either processed or failed
            try
            {
                string filename = System.IO.Path.GetFileName(infile);
                Calvirix.Util.DiskIO.MoveFile(infile, System.IO.Path.Combine(folder, filename));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps the base name and swaps the extension, e.g. claims.x12 becomes claims.xlsx, or
        /// claims.csv when OutputExcelFile is false.
        /// </summary>
        static string outputFileName(string infile)
        {
            return Path.GetFileNameWithoutExtension(infile) + (BatchSettings.OutputExcelFile ? ".xlsx" : ".csv");
        }
    }
}
