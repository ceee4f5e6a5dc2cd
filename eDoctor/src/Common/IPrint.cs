/*
 * Callback that receives the name of a file retrieved for printing.
 */
using static System.Collections.Specialized.BitVector32;
using eDoctor.Entities;

namespace eDoctor.Common
{
    public interface IPrint
    {
        void FileForPrintRetrieved(string strFilename);
    }
}
