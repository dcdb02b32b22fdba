using System;
using Calvirix.Edi.Bin;
using Calvirix.Hipaa.App.Def;

namespace Calvirix.Hipaa.App.Hipaa835.Alvatra
{
    public static class Export835Alvatra
    {
        /// <summary>
        /// One sheet for each transaction set (one payment), named after its TRN02, the check or
        /// EFT trace number, else after its position in the file; a row for each claim (CLP).
        /// </summary>
        public static HipaaBook Create(CEdiFile edi, bool duplicateRow)
        {
            if (edi.TransactionSetType != "835")
                throw new Exception("The file is not an 835.");

            HipaaBook book = new HipaaBook();
            for (int i = 0; i < edi.TransactionSets.Count; i++)
            {
                string[] trn = edi.TransactionSets[i].Find(segment => segment[0] == "TRN");
                string name = trn != null && trn.Length > 2 && trn[2].Length > 0 ? trn[2] : (i + 1).ToString();
                HipaaSheet sheet = new HipaaSheet { Name = name };
                sheet.Add(edi.TransactionSets[i], "CLP", duplicateRow);
                book.Sheets.Add(sheet);
            }
            return book;
        }
    }
}
