using System;
using System.Collections.Generic;
using Calvirix.Edi.Bin;
using Calvirix.Hipaa.App.Hipaa2ExcelBatchWF.Alvatra;

namespace Calvirix.Hipaa.Data
{
    public static class Parser
    {
        static readonly string[] Openers = { "ISA", "GS", "ST" };

        /// <summary>
        /// Returns null when the file is well formed, else a message. edi is always set, and holds
        /// the transaction sets completed before any error. Only the envelopes are checked: ISA/IEA
        /// around GS/GE around ST/SE, every other segment inside a transaction set, and one
        /// functional group type in the whole file.
        /// </summary>
        public static string Parse(string file, out CEdiFile edi)
        {
            edi = new CEdiFile();
            ParseFile2Segments seg;
            try
            {
                seg = new ParseFile2Segments(file);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            // level: 0 outside, 1 in an interchange, 2 in a group, 3 in a transaction set.
            int level = 0;
            int[] openedAt = new int[3];
            string groupType = null;
            List<string[]> set = null;
            for (int i = 0; i < seg.Segments.Count; i++)
            {
                string[] elements = seg.Segments[i].Split(seg.DeDelimiter);
                string id = elements[0];
                int want, next;
                switch (id)
                {
                    case "ISA": want = 0; next = 1; break;
                    case "GS": want = 1; next = 2; break;
                    case "ST": want = 2; next = 3; break;
                    case "SE": want = 3; next = 2; break;
                    case "GE": want = 2; next = 1; break;
                    case "IEA": want = 1; next = 0; break;
                    default: want = 3; next = 3; break;
                }
                if (level != want)
                    return String.Format("Segment {0} at position {1} is out of place.", id, i + 1);
                if (next > level)
                    openedAt[level] = i + 1;
                level = next;

                if (id == "GS")
                {
                    string type = elements.Length > 1 ? elements[1] : "";
                    if (groupType == null)
                        groupType = type;
                    else if (type != groupType)
                        return "All functional groups in the file must have the same type.";
                }
                else if (id == "ST")
                    set = new List<string[]>();

                if (set != null)
                    set.Add(elements);
                if (id == "SE")
                {
                    edi.TransactionSets.Add(set);
                    set = null;
                }
            }

            if (level > 0)
                return String.Format("Segment {0} at position {1} is not closed.", Openers[level - 1], openedAt[level - 1]);
            if (edi.TransactionSets.Count == 0)
                return "The file holds no transaction set.";
            return null;
        }
    }
}
