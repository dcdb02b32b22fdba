using System.Collections.Generic;

namespace Calvirix.Edi.Bin
{
    /// <summary>
    /// A parsed X12 file: its transaction sets in file order, each the list of its segments from
    /// ST to SE, each segment split into its elements ([0] is the segment ID).
    /// </summary>
    public class CEdiFile
    {
        public List<List<string[]>> TransactionSets { get; } = new List<List<string[]>>();

        /// <summary>
        /// The first set's ST01, such as "835"; null when there is no set.
        /// </summary>
        public string TransactionSetType
        {
            get { return TransactionSets.Count == 0 ? null : TransactionSets[0][0][1]; }
        }
    }
}
