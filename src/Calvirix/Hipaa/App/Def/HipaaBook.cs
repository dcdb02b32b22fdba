using System.Collections.Generic;

namespace Calvirix.Hipaa.App.Def
{
    public class HipaaBook
    {
        public List<HipaaSheet> Sheets { get; } = new List<HipaaSheet>();
    }

    public class HipaaSheet
    {
        public string Name { get; set; }

        /// <summary>
        /// The column names, in the order first seen.
        /// </summary>
        public List<string> Columns { get; } = new List<string>();

        /// <summary>
        /// Each row maps a column name to its value.
        /// </summary>
        public List<Dictionary<string, string>> Rows { get; } = new List<Dictionary<string, string>>();

        /// <summary>
        /// True for a first row of column names.
        /// </summary>
        public bool Header { get; set; } = true;

        /// <summary>
        /// Flattens one transaction set into rows. ST and SE are left out; the segments before the
        /// first recordId segment are the header, and each recordId segment starts a row that
        /// runs to the next one. A cell's column is the segment ID, "#k" for its k-th occurrence
        /// in the row (header included) when k is 2 or more, and the element's position:
        /// "CLP-01", "N1#2-02". The header's values go into every row with duplicateRow, else into
        /// the first row only. A set with no recordId segment gives one row: its header.
        /// </summary>
        public void Add(List<string[]> transactionSet, string recordId, bool duplicateRow)
        {
            List<string[]> header = new List<string[]>();
            List<List<string[]>> records = new List<List<string[]>>();
            foreach (string[] segment in transactionSet)
            {
                if (segment[0] == "ST" || segment[0] == "SE")
                    continue;
                if (segment[0] == recordId)
                    records.Add(new List<string[]>());
                (records.Count == 0 ? header : records[records.Count - 1]).Add(segment);
            }
            if (records.Count == 0)
                records.Add(new List<string[]>());

            for (int r = 0; r < records.Count; r++)
            {
                Dictionary<string, string> row = new Dictionary<string, string>();
                Dictionary<string, int> seen = new Dictionary<string, int>();
                AddCells(row, seen, header, r == 0 || duplicateRow);
                AddCells(row, seen, records[r], true);
                Rows.Add(row);
            }
        }

        void AddCells(Dictionary<string, string> row, Dictionary<string, int> seen, List<string[]> segments, bool write)
        {
            foreach (string[] segment in segments)
            {
                int k;
                seen.TryGetValue(segment[0], out k);
                seen[segment[0]] = ++k;
                if (!write)
                    continue;

                string id = k < 2 ? segment[0] : segment[0] + "#" + k;
                for (int e = 1; e < segment.Length; e++)
                {
                    if (segment[e].Length == 0)
                        continue;
                    string column = id + "-" + e.ToString("00");
                    if (!Columns.Contains(column))
                        Columns.Add(column);
                    row[column] = segment[e];
                }
            }
        }
    }
}
