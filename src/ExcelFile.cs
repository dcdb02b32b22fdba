/*
 * Writes a HipaaBook through a new DxExcelFile on each call, either as one file in the chosen
 * format or split into several files whose names are returned.
 */
using System;
using System.Collections.Generic;
using Calvirix.Hipaa.App.Def;
using Calvirix.Hipaa.App.DxExcel;

namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF
{
    class ExcelFile
    {
        public static void Write(HipaaBook book, String outfile, bool ExcelXlsx)
        {
            IExcel excel = new DxExcelFile ();
            // True selects xlsx, false selects CSV.
            if (ExcelXlsx)
                excel.Write (book, outfile, ExcelOutputFormat.ExcelXlsx);
            else
                excel.Write (book, outfile, ExcelOutputFormat.Csv);
        }

        public static List<string> WriteMultipleExcelFile(HipaaBook book, string outfile)
        {
            IExcel excel = new DxExcelFile();
            return excel.WriteMultipleExcelFiles(book, outfile);
        }
    }
}
