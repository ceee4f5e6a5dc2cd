using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using iTextSharp.text.pdf;

namespace Utilities
{
    public static partial class Utils
    {
        /// <summary>
        /// Writes newFile as the template with its form fields filled and flattened. Each value
        /// goes to the field of its key (keys without a field are passed over) in the DejaVu font
        /// of Assets, so that Greek shows; fields named "..._autoFontSize" get a font size that
        /// fits the field.
        /// </summary>
        public static void fillPdfTemplate(Dictionary<string, string> fieldValues, string templatePath, string newFile)
        {
            string fontPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Assets", "DejaVuSansMono.ttf");
            BaseFont font = BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);

            PdfReader reader = new PdfReader(templatePath);
            try
            {
                using (FileStream output = new FileStream(newFile, FileMode.Create))
                {
                    PdfStamper stamper = new PdfStamper(reader, output);
                    AcroFields fields = stamper.AcroFields;
                    foreach (KeyValuePair<string, string> field in fieldValues)
                    {
                        fields.SetFieldProperty(field.Key, "textfont", font, null);
                        if (field.Key.EndsWith("_autoFontSize"))
                            fields.SetFieldProperty(field.Key, "textsize", 0f, null);
                        fields.SetField(field.Key, field.Value);
                    }
                    stamper.FormFlattening = true;
                    stamper.Close();
                }
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Writes a copy of the PDF, "name_protected.pdf" beside it, that opens without a password
        /// but may only be printed: changing it needs an owner password that is drawn at random
        /// and kept nowhere. Returns the copy's path.
        /// </summary>
        public static string ProtectPdfFileWithRandomPass(string pdfPath)
        {
            byte[] random = new byte[24];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            string ownerPassword = System.Convert.ToBase64String(random);
            string protectedPath = Path.Combine(Path.GetDirectoryName(pdfPath), Path.GetFileNameWithoutExtension(pdfPath) + "_protected.pdf");

            PdfReader reader = new PdfReader(pdfPath);
            try
            {
                using (FileStream output = new FileStream(protectedPath, FileMode.Create))
                {
                    PdfEncryptor.Encrypt(reader, output, true, null, ownerPassword, PdfWriter.AllowPrinting);
                }
            }
            finally
            {
                reader.Close();
            }
            return protectedPath;
        }

        /// <summary>
        /// Rewrites the PDF so that it opens the print dialog when a viewer opens it.
        /// </summary>
        public static void ConvertToPrintDialogFile(string pdfPath)
        {
            PdfReader reader = new PdfReader(File.ReadAllBytes(pdfPath));
            try
            {
                using (FileStream output = new FileStream(pdfPath, FileMode.Create))
                {
                    PdfStamper stamper = new PdfStamper(reader, output);
                    stamper.JavaScript = "this.print({bUI: true, bSilent: false, bShrinkToFit: true});";
                    stamper.Close();
                }
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
