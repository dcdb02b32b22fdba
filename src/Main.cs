/*
 * Runs the batch conversion as a window that polls a watch folder. On load it makes sure the four
 * folders exist and starts the timer. Each tick runs one pass that hands every waiting file either
 * to Alvatra835 or to ConvertFile.Do1File, and each outcome is logged as a timestamped line in the
 * status box. The three licence flags are read once per window and passed along, so a licence
 * change only shows in a new window.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Calvirix.Util;
using Calvirix.Hipaa.App.Hipaa2ExcelBatchWF.Alvatra;

namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF
{
    public partial class Main : Form
    {
        // Asked of the licence server once, when the form is created.
        bool H834Licensed = LicenseServer.IsLicensed("834");
        bool H835Licensed = LicenseServer.IsLicensed("835");
        bool H837Licensed = LicenseServer.IsLicensed("837");

        public Main()
        {
            InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e)
        {
            // CreateDirectory does nothing for a folder that already exists, so this can run on
            // every start.
            foreach (string folder in new[] { BatchSettings.WatchFolder, BatchSettings.OutputFolder, BatchSettings.ProcessedFolder, BatchSettings.FailedFolder })
                Directory.CreateDirectory(folder);
            writeStatus("Watching " + Path.GetFullPath(BatchSettings.WatchFolder));
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer stays stopped for the whole pass, so a pass that runs longer than the
            // interval never starts a second pass over the same files. The finally block restarts
            // it even after an exception, so one failed pass does not end the watching.
            timer.Stop();
            try
            {
                ProcessWatchFolder();
            }
            catch (Exception ex)
            {
                writeStatus(ex.Message);
            }
            finally
            {
                timer.Start();
            }
        }

        /// <summary>
        /// One pass over the files in the watch folder. Files written there during the pass, such
        /// as the pieces of a split, wait for the next pass.
        /// </summary>
        internal void ProcessWatchFolder()
        {
            foreach (string file in Directory.GetFiles(BatchSettings.WatchFolder))
            {
                writeStatus("Processing " + Path.GetFileName(file));
                // The Alvatra path is taken only when that setting is on and 835 is licensed.
                // Otherwise the file goes through the general converter, which reports licence
                // refusals itself.
                if (BatchSettings.Alvatra835 && H835Licensed)
                {
                    Alvatra835.processFile(file, this);
                }
                else
                {
                    string status = ConvertFile.Do1File(file, H834Licensed, H835Licensed, H837Licensed);
                    // A null or empty status means there is nothing to report.
                    if (!String.IsNullOrEmpty(status))
                        writeStatus(status);
                }
            }
        }

        internal void writeStatus(string text)
        {
            txtStatus.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + text + Environment.NewLine);
        }

        internal void MoveInputFilesAfterProcessing(string infile, string folder)
        {
            try
            {
                // Keeps the file name and changes only the folder. A failed move is written to the
                // status box rather than thrown, so the rest of the pass goes on.
                DiskIO.MoveFile(infile, Path.Combine(folder, Path.GetFileName(infile)));
            }
            catch (Exception ex)
            {
                writeStatus("Error while moving " + Path.GetFileName(infile) + ": " + ex.Message);
            }
        }
    }
}
