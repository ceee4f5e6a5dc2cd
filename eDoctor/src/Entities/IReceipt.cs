/*
 * Contract for a receipt: price, branch number, a cancel flag with its string form, a type
 * identifier, and printable attributes as string pairs.
 */
using System.Collections.Generic;

namespace eDoctor.Entities
{
    public interface IReceipt
    {
        double getPrice();
        string BranchNum { get; set; }
        bool IsCanceled { get; set; }
        string IsCanceledString { get; }
        string ReceiptTypeID { get; }
        Dictionary<string, string> GetPrintableAttributes();
    }
}
