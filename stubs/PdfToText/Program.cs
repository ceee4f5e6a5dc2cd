// Stand-in for Xpdf's pdftotext (a Windows program that no registry serves), which
// ReceiptUtils.ExecuteCommand runs as "pdftotext.exe -enc UTF-8 -raw <pdf>":
//   pdftotext.exe [-enc <encoding>] [-raw] <pdf> [<txt>]
// writes the text of each page in content-stream order (PdfPig's content-order extractor), a
// line per text line and a form feed after each page, to <txt> (default: the PDF's name with
// .txt) in the encoding named (UTF-8 by default). Exit codes as Xpdf's: 0 done, 1 the PDF could
// not be read, 2 the text file could not be written, 99 bad arguments.
using System;
using System.IO;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace PdfToText
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Encoding encoding = new UTF8Encoding(false);
            string pdf = null, txt = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-enc" && i + 1 < args.Length)
                    encoding = args[++i].Equals("UTF-8", StringComparison.OrdinalIgnoreCase) ? encoding : Encoding.GetEncoding(args[i]);
                else if (args[i] == "-raw")
                    continue;
                else if (args[i].StartsWith("-") || txt != null)
                    return 99;
                else if (pdf == null)
                    pdf = args[i];
                else
                    txt = args[i];
            }
            if (pdf == null)
                return 99;

            StringBuilder text = new StringBuilder();
            try
            {
                using (PdfDocument document = PdfDocument.Open(pdf))
                {
                    foreach (var page in document.GetPages())
                        text.Append(ContentOrderTextExtractor.GetText(page)).Append('\n').Append('\f');
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            try
            {
                File.WriteAllText(txt ?? Path.ChangeExtension(pdf, ".txt"), text.ToString(), encoding);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            return 0;
        }
    }
}
