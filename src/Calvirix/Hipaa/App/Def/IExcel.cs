using System.Collections.Generic;

namespace Calvirix.Hipaa.App.Def
{
    public enum ExcelOutputFormat
    {
        ExcelXlsx,
        Csv
    }

    public interface IExcel
    {
        void Write(HipaaBook book, string outfile, ExcelOutputFormat format);

        /// <summary>
        /// Writes each sheet as a workbook of its own and returns their names, in order.
        /// </summary>
        List<string> WriteMultipleExcelFiles(HipaaBook book, string outfile);
    }
}
