/*
 * Starts the Windows Forms application and runs the batch window until it closes.
 */
using System;
using System.Windows.Forms;

namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}
