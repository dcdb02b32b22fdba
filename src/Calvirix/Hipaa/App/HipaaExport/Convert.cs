using System;
using System.Collections.Generic;
using Calvirix.Edi.Bin;
using Calvirix.Hipaa.Data;
using Calvirix.Hipaa.App.Def;

namespace Calvirix.Hipaa.App.HipaaExport
{
    public static class Convert
    {
        /// <summary>
        /// One sheet, named after the transaction set type, with a row for each record: a member
        /// (INS) of an 834, a claim (CLP) of an 835, a hierarchical level (HL) of an 837. A parser
        /// message is thrown unless ignoreErrors, which converts the sets read before it.
        /// </summary>
        public static HipaaBook Execute(string file, bool header, bool duplicateRow, bool h834Licensed, bool h835Licensed, bool h837Licensed, bool ignoreErrors)
        {
            CEdiFile edi;
            string message = Parser.Parse(file, out edi);
            if (message != null && !ignoreErrors)
                throw new Exception(message);

            string type = edi.TransactionSetType;
            string recordId;
            bool licensed;
            switch (type)
            {
                case "834": recordId = "INS"; licensed = h834Licensed; break;
                case "835": recordId = "CLP"; licensed = h835Licensed; break;
                case "837": recordId = "HL"; licensed = h837Licensed; break;
                case null: throw new Exception("The file holds no transaction set.");
                default: throw new Exception("Transaction set " + type + " can't be converted.");
            }
            if (!licensed)
                throw new Exception("The " + type + " conversion is not licensed.");

            HipaaSheet sheet = new HipaaSheet { Name = type, Header = header };
            foreach (List<string[]> set in edi.TransactionSets)
                sheet.Add(set, recordId, duplicateRow);
            HipaaBook book = new HipaaBook();
            book.Sheets.Add(sheet);
            return book;
        }
    }
}
