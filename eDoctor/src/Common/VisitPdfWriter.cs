/*
 * Builds a one-page PDF summary of a clinic visit and saves it under the common application data
 * folder. The constructor prepares the fonts and reads, once, the ID of the doctor contact detail
 * to print, taken from the setting whose Code is 8. PrintVisit uses those fields on every call. It
 * draws the doctor header, a label column beside a bold value column for patient and visit data,
 * the date and two signature blocks. It then adds an open action that runs print JavaScript, saves
 * the file and returns its full path.
 */
using System;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using eDoctor.Model;
using CommonServiceLocator;
using eDoctor.Repositories;
using System.IO;
using System.Globalization;
using System.Windows;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Net.NetworkInformation;

namespace eDoctor.Common
{
	public class VisitPdfWriter
	{
		XPdfFontOptions options;
		XFont font;
		XFont boldFont;
		XFont underlinedFont;
		XFont largeFont;
		/// <summary>
		/// Stays 0 when the setting is missing, empty or not an integer, so PrintVisit then prints
		/// the contact line only for a contact detail whose ID is 0.
		/// </summary>
		int settingDoctorContactDetailId;

		public VisitPdfWriter()
		{
			// Unicode encoding lets the Greek labels and names render with the embedded font.
			options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);
			font = new XFont("Times New Roman", 12, XFontStyleEx.Regular, options);
			boldFont = new XFont("Times New Roman", 12, XFontStyleEx.Bold, options);
			underlinedFont = new XFont("Times New Roman", 12, XFontStyleEx.Bold | XFontStyleEx.Underline, options);
			largeFont = new XFont("Times New Roman", 20, XFontStyleEx.Bold, options);

			SettingRepository settingRepository = new SettingRepository(ServiceLocator.Current.GetInstance<IDataContext>());
			Setting setting = settingRepository.All().Where(s => s.Code == (long)8).FirstOrDefault();
			if (setting != null && !String.IsNullOrEmpty(setting.Value)) {
				int id = 0;
				// A value such as "abc" fails to parse and leaves id at 0, without showing the
				// message below.
				Int32.TryParse(setting.Value, out id);
				this.settingDoctorContactDetailId = id;
			}
			else {
				 // Only a warning; construction goes on with the ID left at 0.
				 MessageBox.Show("Ορίστε από τις ρυθμίσεις τα Στοιχεια Επικοινωνίας Γιατρού (Για εκτύπωση στο Ατομικού έντυπο ΕΟΠΥΥ)");
			}
    }

		public String PrintVisit(Visit visit, string diagnosis)
		{
			if (visit == null)
				throw new ArgumentNullException("visit");

			// The name depends only on AMKA and the day, so two visits of one patient on the same
			// day give the same path.
			string pdfFileName = string.Format("visit_{0}_{1}.pdf", visit.Patient.PersonalDetail.AMKA, visit.VisitDate.ToString("ddMMyyyy"));

			try
			{
				PdfDocument document = new PdfDocument();
				PdfPage page = document.AddPage();

				XGraphics g = XGraphics.FromPdfPage(page);
					XTextFormatter tf = new XTextFormatter(g);
					tf.Alignment = XParagraphAlignment.Left;
					// Two lines in a 40-unit box: upper-cased surname and name, then the
					// speciality.
					tf.DrawString(String.Format("{0} {1}\n{2}",
							visit.Doctor.PersonalDetail.Surname.ToUpper(CultureInfo.InvariantCulture), visit.Doctor.PersonalDetail.Name.ToUpper(CultureInfo.InvariantCulture), visit.Doctor.Speciality.Title.ToUpper(CultureInfo.InvariantCulture)),
							largeFont,
							XBrushes.Black,
							new XRect(45, 45, page.Width - 90, 40),
							XStringFormats.TopLeft);

                    // If no doctor contact detail matches the configured ID, the band from y 90 to
                    // 195 stays blank.
                    ContactDetail dcd = visit.Doctor.PersonalDetail.ContactDetails.Where(d => d.ID == settingDoctorContactDetailId).FirstOrDefault();
                    if (dcd != null)
                    {
                        tf.DrawString(String.Format("{0} {1} | Κινητό: {2} | Τηλέφωνο: {3} | Α.Φ.Μ.: {4} | Α.Μ.Κ.Α.: {5} |" +
                            "Ιατρικός Σύλλογος: {6}| Α.Μ. στον Ιατρικό Σύλλογο: {7}", dcd.StreetNumber,
                            dcd.PostCode,
                            dcd.PersonalDetail.MobileNumber,
                            dcd.PhoneNumber,
                            dcd.PersonalDetail.AFM,
                            dcd.PersonalDetail.AMKA,
                            visit.Doctor.MedicalAssociation.Title, visit.Doctor.MedicalAssociationAm),
                                                            font,
                                                            XBrushes.Black,
                                                            new XRect(45, 90, page.Width - 90, 100),
                                                            XStringFormats.TopLeft);
                    }
					g.DrawLine(new XPen(XColor.FromName("black")), 45, 195, (page.Width - 90), 195);

					tf.DrawString("ΕΠΙΣΚΕΨΗ ΣΤΟ ΙΑΤΡΕΙΟ", 
						largeFont,
						XBrushes.Black,
						new XRect(45, 200, page.Width - 90, 40),
						XStringFormats.TopLeft);

					// Labels and values are matched row by row. When VisitNumber is blank, both
					// columns emit an empty first line, so the remaining rows stay aligned.
					tf.DrawString((visit.VisitNumber.Trim() != "" ? "ΑΡΙΘΜΟΣ ΕΠΙΣΚΕΨΗΣ:\n" : "\n") +
						"ΟΝΟΜΑΤΕΠΩΝΥΜΟ:\n" + 
						"ΔΙΕΥΘΥΝΣΗ:\n" + 
						"ΤΗΛΕΦΩΝΟ:\n" + 
						"ΑΣΦΑΛΙΣΗ:\n" + 
						"Α.Μ.Α.:\n" + 
						"A.M.K.A.:\n" +
						"ΑΝΑΓΡΑΦΗ ΦΑΡΜΑΚΩΝ:\n" +
						"ΑΝΑΓΡΑΦΗ ΕΞΕΤΑΣΕΩΝ:\n\n" +
						"\nΔΙΑΓΝΩΣΗ:\n", 
						font,
						XBrushes.Black,
						new XRect(45, 240, 150, 200),
						XStringFormats.TopLeft);

					// Address and phone come from the patient's first contact detail only. The
					// leading "\n\n" before the diagnosis mirrors the two blank lines above the
					// diagnosis label.
					tf.DrawString(String.Format("{0}\n", (visit.VisitNumber.Trim() != "" ? visit.VisitNumber : "")) +
						String.Format("{0} {1}\n", visit.Patient.PersonalDetail.Surname, visit.Patient.PersonalDetail.Name) +
						String.Format("{0}\n", visit.Patient.PersonalDetail.ContactDetails.Select(pcd => pcd.StreetNumber + " " + pcd.PostCode + " " + pcd.City).FirstOrDefault()) +
						String.Format("{0}\n", visit.Patient.PersonalDetail.ContactDetails.Select(pcd => pcd.PhoneNumber).FirstOrDefault()) +
						String.Format("{0}\n", visit.Patient.HelathFund.Title) +
						String.Format("{0}\n", visit.Patient.AM) +
						String.Format("{0}\n", visit.Patient.PersonalDetail.AMKA) +
						String.Format("{0}\n", visit.Prescriptions.Count > 0 ? "NAI" : "ΟΧΙ") +
						String.Format("{0}\n", visit.Referrals.SelectMany(r => r.ReferralExaminations).Count() > 0 ? "NAI" : "ΟΧΙ") +
						String.Format("\n\n{0}\n", diagnosis),
						boldFont,
						XBrushes.Black,
						new XRect(200, 240, page.Width - 245, 200),
						XStringFormats.TopLeft);

					// Closes the 200-unit-high data boxes that start at y 240.
					g.DrawLine(new XPen(XColor.FromName("black")), 45, 440, (page.Width - 90), 440);

					// MMMM takes the month name from the current culture.
					tf.DrawString(visit.VisitDate.ToString("dd MMMM yyyy"),
						font,
						XBrushes.Black,
						new XRect(45, 450, page.Width - 90, 20),
						XStringFormats.TopLeft);

					// Doctor and patient signature blocks split the page width in half at the same
					// height.
					tf.DrawString("ΙΑΤΡΟΣ\n\n\n(Σφραγίδα Υπογραφή)",
						font,
						XBrushes.Black,
						new XRect(45, 475, page.Width / 2 - 45, 100),
						XStringFormats.TopLeft);

					tf.DrawString("ΑΣΘΕΝΗΣ\n\n\n(Υπογραφή)",
						font,
						XBrushes.Black,
						new XRect(page.Width / 2, 475, page.Width / 2 - 45, 100),
						XStringFormats.TopLeft);

        #region PRINT PDF WITH JAVASCRIPT WITHOT OPENING PDF FILE
        //The following code is reletad to printing the pdf upon openning the pdf file

        PdfDictionary dict = new PdfDictionary(document);
        // Builds a JavaScript action whose script asks the viewer to print, showing the print
        // dialog.
        dict.Elements["/S"] = new PdfName("/JavaScript");
        dict.Elements["/JS"] = new PdfString("this.print(true);");
        // Registering the dictionary as an indirect object is what lets the catalog reference it
        // below.
        document.Internals.AddObject(dict);
        // assign as OpenActionn
        document.Internals.Catalog.Elements["/OpenAction"] =
        PdfInternals.GetReference(dict);


        #endregion

        // CreateDirectory returns the existing folder without error if it is already there.
        DirectoryInfo dirInfo = Directory.CreateDirectory(String.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "easymed"));
				pdfFileName = String.Format("{0}\\{1}", dirInfo.FullName, pdfFileName);
				document.Save(pdfFileName);
			}
			catch (Exception ex)
			{
				// The exception is passed to the UIPolicy handling policy and then rethrown, so
				// callers still see the failure and get no path.
				ExceptionPolicy.HandleException(ex, "UIPolicy");
				throw ex;
			}

			// The full path of the saved file, not the bare name built at the start.
			return pdfFileName;
		}
}
}
