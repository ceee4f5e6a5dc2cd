using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities;

namespace eDoctor.Common
{
    /// <summary>
    /// What the statistics portal stores for a QR code printed by reference: the code's id and
    /// its text.
    /// </summary>
    public class EncodedQR
    {
        public string UUID { get; set; }
        public string EncodedData { get; set; }
    }

    /// <summary>
    /// The text of the QR codes printed on a statistics page: title, doctor, info rows, column
    /// headers, the data rows, footers and the security text. The data rows are split into parts
    /// (SplittedDataTable) so that the text of each part fits in one QR code; every part carries
    /// the header, its rows, the footers and the security text.
    /// </summary>
    public class QrCodeMaker
    {
        /// <summary>
        /// The longest query text (after URL escaping) that one QR code is given.
        /// </summary>
        public const int MaxPartLength = 2000;

        public string Title { get; set; }
        public string Name { get; set; }
        public QRMethodType QRMethod { get; set; }

        private readonly List<string> infoTable = new List<string>();
        private readonly List<string> headers = new List<string>();
        private readonly List<string> dataTable = new List<string>();
        private readonly List<string> footers = new List<string>();
        private readonly List<string> securityTable = new List<string>();

        public void AddInfoTableItem(string label, string value)
        {
            infoTable.Add(label + " " + value);
        }

        public void AddHeaders(IList<string> tableHeaders)
        {
            headers.AddRange(tableHeaders);
        }

        /// <summary>
        /// A data row, or (isSecurity) the security text that closes every part.
        /// </summary>
        public void AddData(List<string> tableItem, bool isSecurity)
        {
            (isSecurity ? securityTable : dataTable).Add(string.Join(";", tableItem));
        }

        public void AddFooter(List<string> tableFooter)
        {
            footers.Add(string.Join(";", tableFooter));
        }

        /// <summary>
        /// The data rows in parts that each fit in one QR code; a part has at least one row, and
        /// there is always at least one part.
        /// </summary>
        public List<List<string>> SplittedDataTable
        {
            get
            {
                List<List<string>> parts = new List<List<string>> { new List<string>() };
                foreach (string row in dataTable)
                {
                    List<string> current = parts[parts.Count - 1];
                    if (current.Count > 0 && Escape(PartText(current.Concat(new[] { row }), parts.Count, parts.Count)).Length > MaxPartLength)
                    {
                        current = new List<string>();
                        parts.Add(current);
                    }
                    current.Add(row);
                }
                return parts;
            }
        }

        /// <summary>
        /// The query text of part i for a QR code that holds the whole text ("data=...").
        /// </summary>
        public string GetText(int i)
        {
            List<List<string>> parts = SplittedDataTable;
            return "data=" + Escape(PartText(parts[i], i + 1, parts.Count));
        }

        /// <summary>
        /// Part i for a QR code printed by reference: "UUID" a new id, "fileEncrypt" the part's
        /// text in Base64 (what the portal stores under the id), "toReturn" the query text that
        /// the code holds ("id=...").
        /// </summary>
        public Dictionary<string, string> GetServiceText(int i)
        {
            List<List<string>> parts = SplittedDataTable;
            string uuid = Guid.NewGuid().ToString();
            return new Dictionary<string, string>
            {
                { "UUID", uuid },
                { "fileEncrypt", Convert.ToBase64String(Encoding.UTF8.GetBytes(PartText(parts[i], i + 1, parts.Count))) },
                { "toReturn", "id=" + Escape(uuid) }
            };
        }

        private string PartText(IEnumerable<string> rows, int part, int partCount)
        {
            List<string> lines = new List<string> { Title, Name };
            lines.AddRange(infoTable);
            lines.Add(string.Join(";", headers));
            lines.AddRange(rows);
            lines.AddRange(footers);
            lines.AddRange(securityTable);
            lines.Add(part + "/" + partCount);
            return string.Join("\n", lines);
        }

        private static string Escape(string text)
        {
            return Uri.EscapeDataString(text ?? "");
        }
    }
}
