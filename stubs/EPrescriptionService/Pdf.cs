// Stand-in for the national e-prescription service: the printable copy of a document, as a
// one-page PDF of its text lines (characters outside Latin-1 are shown as '?', since the page
// uses the standard Helvetica font).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EPrescriptionService
{
    public static class Pdf
    {
        public static byte[] Write(IEnumerable<string> lines)
        {
            StringBuilder content = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
            foreach (string line in lines.Take(55))
            {
                string text = new string(line.Select(c => c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                content.Append("(" + text + ") Tj T*\n");
            }
            content.Append("ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Encoding.GetEncoding(28591).GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream"
            };
            Encoding latin1 = Encoding.GetEncoding(28591);
            using (MemoryStream pdf = new MemoryStream())
            {
                List<long> offsets = new List<long>();
                Write(pdf, latin1, "%PDF-1.4\n");
                for (int i = 0; i < objects.Length; i++)
                {
                    offsets.Add(pdf.Length);
                    Write(pdf, latin1, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = pdf.Length;
                Write(pdf, latin1, "xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n"))
                    + "trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                return pdf.ToArray();
            }
        }

        private static void Write(Stream stream, Encoding encoding, string text)
        {
            byte[] bytes = encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
