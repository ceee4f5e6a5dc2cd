/*
 * Turns the rows, groups and footers of a Telerik RadGridView of statistics into printable data:
 * header lists, a title, a temporary file path, rows of cells that each carry a width value, and
 * footer rows. The StatisticsDisplay mode given at construction decides which header set, title,
 * file name prefix and row layout is produced. In pie chart mode, the type stored by
 * SetExecutedByMedicineType adds its Title to the file name and the title. The grouped
 * all-medicine row builders and the footer builder also push the license key, dates, barcodes,
 * money texts and the footer total into the shared SecurityTextCalculator, so calling them changes
 * that object's state. For the same flag, getColumnHeaders and getPrintableRowItems are meant to
 * produce matching columns, and setFromToDates should run before rows are built with the
 * key/from/to prefix.
 */
using static eDoctor.ViewModel.MedicinesStatisticsViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using eDoctor.Model;
using System.IO;
using Utilities;

namespace eDoctor.Common
{
	/// <summary>
	/// Keeps the display mode, the grid, the date range and the pie type, so that every getter
	/// reads this shared state rather than taking it as arguments.
	/// </summary>
	public class GridPrintManager
	{
		/// <summary>
		/// Stays null until SetExecutedByMedicineType is called. While it is null, the title and
		/// file name get no pie type suffix.
		/// </summary>
		private ExecutedByMedicineType _pieType;

		
		
		/// <summary>
		/// Stays at the DateTime default until setFromToDates runs. Built rows would then print the
		/// from/to cells as 01-01-0001.
		/// </summary>
		private DateTime _fromDate = new DateTime();
		private DateTime _toDate = new DateTime();
        /// <summary>
        /// Shared with the caller. The all-medicine row builders and getPrintableFooterRowItems add
        /// to it each time they run, so building rows twice feeds it twice.
        /// </summary>
        private SecurityTextCalculator m_securityTextCalculator;
        /// <summary>
        /// getTitle calls getDescriptionForTitle on it for every known mode, so it must be non-null
        /// before a title is requested.
        /// </summary>
        public VerifiedStatisticsData VerifiedStatisticsData { get; set; }
		public RadGridView GridView { get; set; }
		public StatisticsDisplay StatsDisplay { get; set; }

		/// <summary>
		/// Stores the four references as given, without checks. The grid and display mode decide
		/// the output of every other method.
		/// </summary>
		public GridPrintManager(RadGridView radGridView, StatisticsDisplay statsDisplay, SecurityTextCalculator securityTextCalculator, VerifiedStatisticsData verifiedStatisticsData)
		{
			GridView = radGridView;
			StatsDisplay = statsDisplay;
			m_securityTextCalculator = securityTextCalculator;
			VerifiedStatisticsData = verifiedStatisticsData;
		}

		/// <summary>
		/// Sets the dates printed in the second and third prefix cells. They only take effect in
		/// rows built after this call.
		/// </summary>
		public void setFromToDates(DateTime dtFrom, DateTime dtTo)
		{
			_fromDate = dtFrom;
			_toDate = dtTo;
		}

		/// <summary>
		/// With the flag set, the three prefix headers come first, matching the license key part
		/// and the two dates that the row builders put at the start of each row. A mode with no
		/// branch below yields only those three headers, or an empty list when the flag is off.
		/// </summary>
		public List<string> getColumnHeaders(bool bShowKeyFromTo)
		{
			List<string> headers = new List<string>();

			if (bShowKeyFromTo)
			{
				headers.Add("ΚΛΕΙΔΙ");
				headers.Add("ΑΠΟ");
				headers.Add("ΕΩΣ");
			}
			// ALL_MEDICINE, MEDICINE_BY_QUANTITY and MEDICINE_BY_RETAILPRICE share the same nine
			// headers. ALL_MEDICINE rows are filled from grid groups and aggregates, while the
			// other two take item properties in this order.
			if (StatsDisplay == StatisticsDisplay.ALL_MEDICINE)
            {
                headers.Add("ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ");
				headers.Add("ΔΡΑΣΤΙΚΗ ΟΥΣΙΑ");
				headers.Add("BARCODE");
				headers.Add("ΑΣΘ.");
				headers.Add("ΕΚΤ.");
				headers.Add("ΣΥΝΟΛΟ");
				headers.Add("ΠΡΤ.");
				headers.Add("ΣΥΝ.ΠΡΤ.");
                headers.Add("ΔΙΑΦ.");
			}
			else if (StatsDisplay == StatisticsDisplay.MEDICINE_BY_QUANTITY)
            {
                headers.Add("ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ");
				headers.Add("ΔΡΑΣΤΙΚΗ ΟΥΣΙΑ");
				headers.Add("BARCODE");
				headers.Add("ΑΣΘ.");
				headers.Add("ΕΚΤ.");
				headers.Add("ΣΥΝΟΛΟ");
				headers.Add("ΠΡΤ.");
				headers.Add("ΣΥΝ.ΠΡΤ.");
                headers.Add("ΔΙΑΦ.");
			}
			else if(StatsDisplay == StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
            {
                headers.Add("ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ");
				headers.Add("ΔΡΑΣΤΙΚΗ ΟΥΣΙΑ");
				headers.Add("BARCODE");
				headers.Add("ΑΣΘ.");
				headers.Add("ΕΚΤ.");
				headers.Add("ΣΥΝΟΛΟ");
				headers.Add("ΠΡΤ.");
				headers.Add("ΣΥΝ.ΠΡΤ.");
                headers.Add("ΔΙΑΦ.");
			}
			else if (StatsDisplay == StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST)
            {
                headers.Add("ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ");
                headers.Add("ΠΡΟΤΕΙΝΟΜΕΝΟ ΣΚΕΥΑΣΜΑ");
				headers.Add("BARCODE");
				headers.Add("ΕΚΤΕΛ. ΠΟΣΟΤ.");
				headers.Add("ΣΥΝΟΛ. ΤΙΜΗ");
				headers.Add("ΟΝΟΜΑ");
				headers.Add("ΕΠΩΝΥΜΟ");
			}
			else if (StatsDisplay == StatisticsDisplay.PRESCRIPTIONS_ANALYTIC)
            {
                headers.Add("BARCODE ΣΥΝΤ.");
				headers.Add("ΕΚΔΟΣΗ");
				headers.Add("ΠΡΟΘΕΣΜΙΑ");
				headers.Add("ΕΚΤΕΛΕΣΗ");
				headers.Add("ΕΠΩΝΥΜΟ");
				headers.Add("ΟΝΟΜΑ");
				headers.Add("ΑΜΚΑ");
				headers.Add("STATUS ΣΥΝΤΑΓΗΣ");
				headers.Add("ΣΥΝΟΛΙΚΗ ΤΙΜΗ");
				headers.Add("ΕΙΔΟΣ");
			}
			else if (StatsDisplay == StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES)
            {
                headers.Add("BARCODE ΣΥΝΤ.");
				headers.Add("ΕΚΔΟΣΗ");
				headers.Add("ΠΡΟΘΕΣΜΙΑ");
				headers.Add("ΕΚΤΕΛΕΣΗ");
				headers.Add("ΕΠΩΝΥΜΟ");
				headers.Add("ΟΝΟΜΑ");
				headers.Add("ΑΜΚΑ");
				headers.Add("STATUS ΣΥΝΤΑΓΗΣ");
				headers.Add("ΣΥΝΟΛΙΚΗ ΤΙΜΗ");
			}
			else if (StatsDisplay == StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT)
            {
                headers.Add("ΕΠΩΝΥΜΟ");
				headers.Add("ΟΝΟΜΑ");
				headers.Add("ΑΜΚΑ");
				headers.Add("ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ");
                headers.Add("M.EKT");
                headers.Add("ΠΟΣΟΤ.");
				headers.Add("ΕΚΤΕΛ.");
				headers.Add("ΛΙΑΝ. ΤΙΜΗ");
				headers.Add("ΣΥΝΟΛ. ΤΙΜΗ");
			}
			else if (StatsDisplay == StatisticsDisplay.REFERRALS)
            {
                headers.Add("ΑΡ. ΠΑΡΑΠΕΜΠΤΙΚΟΥ");
				headers.Add("ΕΚΔΟΣΗ");
				headers.Add("ΕΠΩΝΥΜΟ");
				headers.Add("ΟΝΟΜΑ");
				headers.Add("ΑΜΚΑ");
				headers.Add("STATUS ΠΑΡΑΠΕΜΠΤΙΚΟΥ");
				headers.Add("ΚΑΤΗΓΟΡΙΑ ΕΞΕΤΑΣΕΩΝ");
			}
			else if (StatsDisplay == StatisticsDisplay.PIECHART)
			{
				headers.Add("ΕΜΠΟΡΙΚΗ ΟΝΟΜΑΣΙΑ");
				headers.Add("ΣΥΝΤΑΓΕΣ");
				headers.Add("ΠΟΣΟΤΗΤΑ");
			}
			return headers;
		}

		/// <summary>
		/// Builds the temp folder path, then a mode-specific prefix, then a timestamp, and leaves
		/// adding the extension to the caller. A mode not in the switch gives just the temp path
		/// and the timestamp.
		/// </summary>
		public string getFilenameWithoutExtension()
		{
			string filename = Path.GetTempPath();
			
			switch (this.StatsDisplay)
			{
				case StatisticsDisplay.ALL_MEDICINE:
					filename += "Στατιστικά_Σκευασμάτων_";
					break;
                case StatisticsDisplay.MEDICINE_BY_QUANTITY:
                    filename += "Στατιστικά_Σκευασμάτων_Ανα_Ποσότητα_";
                    break;
                case StatisticsDisplay.MEDICINE_BY_RETAILPRICE:
                    filename += "Στατιστικά_Σκευασμάτων_Ανα_Τιμή_";
                    break;
                case StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST:
                    filename += "Στατιστικά_Σκευασμάτων_Με_Αλλαγή_";
                    break;
                case StatisticsDisplay.PRESCRIPTIONS_ANALYTIC:
					filename += "Στατιστικά_Συνταγών_Φαρμάκων_";
					break;
				case StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES:
					filename += "Στατιστικά_Συνταγών_Αναλωσίμων_";
					break;
				case StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT:
					filename += "Στατιστικά_Σκευασμάτων_Ανα_Ασθενή_";
					break;
				case StatisticsDisplay.REFERRALS:
					filename += "Στατιστικά_Παραπεμπτικών_";
					break;
				case StatisticsDisplay.PIECHART:
					// With a pie type titled "X", the prefix becomes this text plus "_(X)_".
					// Without a pie type it becomes this text plus "_", so the timestamp always
					// follows an underscore.
					filename += "Στατιστικά_Τύπου_Σκευασμάτων";
					if (_pieType != null)
					{
						filename += $"_({_pieType.Title})";
					}
					filename += "_";
					break;
			}
			// "yyy" pads the year to at least three digits, so a four-digit year prints whole. The
			// hour is not padded, and a space separates the date from the time. Underscores take
			// the place of colons, which Windows file names do not allow.
			filename += DateTime.Now.ToString("ddMMyyy H_mm_ss");
			return filename;
		}

		/// <summary>
		/// Picks a fixed title for the mode and appends a space plus the description from
		/// VerifiedStatisticsData. An unknown mode returns an empty string right away, without the
		/// description.
		/// </summary>
		public string getTitle()
		{
			string title = "";

			switch (this.StatsDisplay)
			{
				case StatisticsDisplay.ALL_MEDICINE:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΣΚΕΥΑΣΜΑΤΩΝ";
					break;
				case StatisticsDisplay.MEDICINE_BY_QUANTITY:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΣΚΕΥΑΣΜΑΤΩΝ ΑΝΑ ΠΟΣΟΤΗΤΑ";
					break;
				case StatisticsDisplay.MEDICINE_BY_RETAILPRICE:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΣΚΕΥΑΣΜΑΤΩΝ ΑΝΑ ΤΙΜΗ";
					break;
				case StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΣΚΕΥΑΣΜΑΤΩΝ ΜΕ ΑΛΛΑΓΗ";
					break;
				case StatisticsDisplay.PRESCRIPTIONS_ANALYTIC:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΣΥΝΤΑΓΩΝ";
					break;
				case StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΑΝΑΛΩΣΙΜΩΝ";
					break;
				case StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΣΚΕΥΑΣΜΑΤΩΝ ΑΝΑ ΑΣΘΕΝΗ";
					break;
				case StatisticsDisplay.REFERRALS:
					title = "ΣΤΑΤΙΣΤΙΚΑ ΠΑΡΑΠΕΜΠΤΙΚΩΝ";
					break;
				case StatisticsDisplay.PIECHART:
					string title_partial = "ΣΤΑΤΙΣΤΙΚΑ ΤΥΠΟΥ ΣΚΕΥΑΣΜΑΤΩΝ";
					// Adds the pie type's Title in parentheses only when a type has been set.
					// Otherwise the plain title is used.
					if (_pieType != null)
					{
						title_partial += $" ({_pieType.Title})";
					}
					title = title_partial;
					break;
				default: return "";
			}

			title += " " + this.VerifiedStatisticsData.getDescriptionForTitle();
			return title;
		}

		/// <summary>
		/// Only bound columns are kept, and they are sorted by DisplayIndex, so the on-screen order
		/// after the user drags columns is what the footer and change counting walk through.
		/// </summary>
		public List<GridViewBoundColumnBase> getAllColumns()
        {
			return GridView.Columns.OfType<GridViewBoundColumnBase>().OrderBy(c => c.DisplayIndex).ToList();
		}
		
		/// <summary>
		/// Three layouts. ALL_MEDICINE makes one row per second-level group.
		/// PRESCRIPTIONS_BY_PATIENT makes one row per item inside each top-level group. Every other
		/// mode makes one row per item in the grid's view, and the cells come from the item's type.
		/// </summary>
		public List<PrintableGridRowItem> getPrintableRowItems(bool bShowKeyFromTo)
		{
			List<PrintableGridRowItem> lstPrintable = new List<PrintableGridRowItem>();
			// Expects the grid to be grouped on two levels. Each top-level group must hold
			// subgroups, because the as-cast to QueryableCollectionViewGroup gives null for plain
			// items and the next member access would throw.
			if (StatsDisplay == StatisticsDisplay.ALL_MEDICINE)
			{
				for (int i = 0; i < GridView.Items.Groups.Count; i++)
				{
					var group = GridView.Items.Groups[i] as QueryableCollectionViewGroup;
					var lstItemsInside = group.Items;

					for (int j = 0; j < lstItemsInside.Count; j++)
					{
						// Εισαγωγή Keyw From To 
						PrintableGridRowItem currRow = new PrintableGridRowItem();
						if (bShowKeyFromTo)
						{
							// The license key must be at least nine characters long, otherwise
							// Substring throws ArgumentOutOfRangeException. Only its first nine
							// characters are printed.
							currRow.printableCells.Add(new PrintableGridCellItem(App.license.Key.Substring(0,9), 6));
							currRow.printableCells.Add(new PrintableGridCellItem(_fromDate.ToString("dd-MM-yyyy"), 6));
							currRow.printableCells.Add(new PrintableGridCellItem(_toDate.ToString("dd-MM-yyyy"), 6));
						}

						// Runs for every subgroup row whether or not the prefix cells are shown. A
						// grid with five subgroups therefore adds the key and the dates to the
						// calculator five times.
						m_securityTextCalculator.AddLicenseKey(App.license.Key);
						m_securityTextCalculator.AddDates();

                        var item = lstItemsInside[j] as QueryableCollectionViewGroup;
						// The subgroup key is printed as the first data cell, under the commercial
						// name header.
						currRow.printableCells.Add(new PrintableGridCellItem(item.Name.ToString(), 10));

						// The barcode comes from the first item of the subgroup, so every subgroup
						// must be non-empty and must start with a PrescribedMedicinesExt.
						var prescMed = (PrescribedMedicinesExt)item.Items[0];
						var barcode = prescMed.Barcode.Trim();
						var printableCell = new PrintableGridCellItem(barcode, 5);
						currRow.printableCells.Add(printableCell);
						m_securityTextCalculator.AddText(barcode);

						// One cell per aggregate, in the order the aggregates are defined on the
						// grid. The euro sign is removed from the printed cell, but the calculator
						// receives the text unchanged, euro sign included.
						foreach (var aggr in item.AggregateResults)
						{
							var strFormattedValue = aggr.FormattedValue != null ? aggr.FormattedValue.ToString().Replace("€", "") : string.Empty;
							currRow.printableCells.Add(new PrintableGridCellItem(strFormattedValue, 5) { bContainsNumeric = true }); 
                            m_securityTextCalculator.AddMoneyValueText(aggr.FormattedValue != null ? aggr.FormattedValue.ToString() : string.Empty);
                        }

						// The last cell holds the number of changed items in this subgroup, as
						// counted by getChangesInsideGroup.
						var strChanges = getChangesInsideGroup(item);
						currRow.printableCells.Add(new PrintableGridCellItem(strChanges, 5) { bContainsNumeric = true });


						lstPrintable.Add(currRow);
					}
				}
			}
			else if (StatsDisplay == StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT)
            {
				for (int i = 0; i < GridView.Items.Groups.Count; i++)
                {
					var group = GridView.Items.Groups[i] as QueryableCollectionViewGroup;
					var lstItemsInside = group.Items;

					for (int j = 0; j < lstItemsInside.Count; j++)
					{
						// Εισαγωγή Keyw From To 
						PrintableGridRowItem currRow = new PrintableGridRowItem();
						if (bShowKeyFromTo)
						{
							currRow.printableCells.Add(new PrintableGridCellItem(App.license.Key.Substring(0, 9), 6));
							currRow.printableCells.Add(new PrintableGridCellItem(_fromDate.ToString("dd-MM-yyyy"), 6));
							currRow.printableCells.Add(new PrintableGridCellItem(_toDate.ToString("dd-MM-yyyy"), 6));
						}

						PrescribedMedicinesExt prescmeds = (PrescribedMedicinesExt)lstItemsInside[j];
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.PatientSurname.Trim(), 5));
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.PatientName.Trim(), 5));
						// The group key fills the third data cell, under the AMKA header, so the
						// grid is expected to be grouped by that value.
						currRow.printableCells.Add(new PrintableGridCellItem(group.Name.ToString(), 6));
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.CommercialName, 21));
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.ExecutionDate.ExecutionMonth, 5));
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.quantityAsInt.ToString(), 5) { bContainsNumeric = true });
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.soldQuantityAsInt.ToString(), 5) { bContainsNumeric = true });
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.RetailPriceFor1Quantity.ToString(), 5) { bContainsNumeric = true, IsDecimal = true });
						currRow.printableCells.Add(new PrintableGridCellItem(prescmeds.RetailPrice.ToString(), 5) { bContainsNumeric = true, IsDecimal = true });

						lstPrintable.Add(currRow);
					}
				}
            }
			else
			{
				// Walks the items of the grid's current view. Every item adds a row, even when its
				// type and the mode match no branch below; such a row holds only the prefix cells,
				// or no cells at all.
				foreach (var item in GridView.Items)
				{
					// Εισαγωγή Keyw From To 
					PrintableGridRowItem currRow = new PrintableGridRowItem();
					if (bShowKeyFromTo)
					{
						currRow.printableCells.Add(new PrintableGridCellItem(App.license.Key.Substring(0,9), 6));
						currRow.printableCells.Add(new PrintableGridCellItem(_fromDate.ToString("dd-MM-yyyy"), 6));
						currRow.printableCells.Add(new PrintableGridCellItem(_toDate.ToString("dd-MM-yyyy"), 6));
					}

					// Medicine items are laid out per mode. Modes without a branch here, such as
					// REFERRALS or PIECHART, leave the row without data cells.
					if (item is PrescribedMedicinesExt)
					{
						var data = (PrescribedMedicinesExt)item;
						if (StatsDisplay == StatisticsDisplay.MEDICINE_BY_QUANTITY)
                        {
                            currRow.printableCells.Add(new PrintableGridCellItem(data.CommercialName, 26));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.ActiveSubstance, 18));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.Barcode, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.quantityAsInt.ToString(), 5) { bContainsNumeric = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.soldQuantityAsInt.ToString(), 5) { bContainsNumeric = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.RetailPrice.ToString(), 6) { bContainsNumeric = true, IsDecimal = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.MedChangedByPharmacistInt.ToString(), 6) { bContainsNumeric = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.RetailPriceMedPrescrByDoctor.ToString(), 6) { bContainsNumeric = true, IsDecimal = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.NumOfChanges.ToString(), 6) { bContainsNumeric = true });
                        }
                        else if (StatsDisplay == StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                        {
                            currRow.printableCells.Add(new PrintableGridCellItem(data.CommercialName, 24));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.ActiveSubstance, 15));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.Barcode, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.quantityAsInt.ToString(), 5) { bContainsNumeric = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.soldQuantityAsInt.ToString(), 5) { bContainsNumeric = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.RetailPrice.ToString(), 6) { bContainsNumeric = true, IsDecimal = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.MedChangedByPharmacistInt.ToString(), 6) { bContainsNumeric = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.RetailPriceMedPrescrByDoctor.ToString(), 6) { bContainsNumeric = true, IsDecimal = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.NumOfChanges.ToString(), 6) { bContainsNumeric = true });
                        }
                        else if (StatsDisplay == StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST)
                        {
                            currRow.printableCells.Add(new PrintableGridCellItem(data.CommercialName, 21));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.MedicinePrescribedByDoctor, 21));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.Barcode, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.soldQuantityAsInt.ToString(), 5) { bContainsNumeric = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.RetailPrice.ToString(), 6) { bContainsNumeric = true, IsDecimal = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientName, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientSurname, 8));
                        }
                        else if (StatsDisplay == StatisticsDisplay.PRESCRIPTIONS_ANALYTIC)
                        {
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PrescriptionNumber, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PublicationDate, 6));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.DeadlineDate, 6));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.ExecutionDate.ExecutionMonth, 6));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientSurname, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientName, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientAMKA, 5));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PrescriptionStatus, 7));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.RetailPrice.ToString(), 6) { bContainsNumeric = true, IsDecimal = true });
                            currRow.printableCells.Add(new PrintableGridCellItem(data.Repetition, 5));
                        }
                        else if (StatsDisplay == StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES)
                        {
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PrescriptionNumber, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PublicationDate, 6));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.DeadlineDate, 6));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.ExecutionDate.ExecutionMonth, 6));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientSurname, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientName, 8));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PatientAMKA, 5));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.PrescriptionStatus, 7));
                            currRow.printableCells.Add(new PrintableGridCellItem(data.RetailPrice.ToString(), 6) { bContainsNumeric = true, IsDecimal = true });
                        }
						
					}
					else if (item is PrescribedReferralExt)
                    {
						var data = (PrescribedReferralExt)item;
						// A referral item fills cells only in REFERRALS mode. In that mode the
						// seven cells match the seven referral headers.
						if (StatsDisplay == StatisticsDisplay.REFERRALS)
						{
							currRow.printableCells.Add(new PrintableGridCellItem(data.ReferralNumber, 9));
							currRow.printableCells.Add(new PrintableGridCellItem(data.PublicationDate, 6));
							currRow.printableCells.Add(new PrintableGridCellItem(data.PatientSurname, 8));
							currRow.printableCells.Add(new PrintableGridCellItem(data.PatientName, 8));
							currRow.printableCells.Add(new PrintableGridCellItem(data.PatientAMKA, 7));
							currRow.printableCells.Add(new PrintableGridCellItem(data.ReferralStatus, 9));
							currRow.printableCells.Add(new PrintableGridCellItem(data.ExaminationCategory, 22));
						}
					}
					else if (item is GroupedPieMed)
                    {
						var data = (GroupedPieMed)item;
						// Pie items get a wide first cell of 50 and two narrow numeric cells,
						// matching the three pie chart headers.
						if (StatsDisplay == StatisticsDisplay.PIECHART)
                        {
							currRow.printableCells.Add(new PrintableGridCellItem(data.CommercialName, 50));
							currRow.printableCells.Add(new PrintableGridCellItem(data.PrescriptionsRelated.ToString(), 4) { bContainsNumeric = true });
							currRow.printableCells.Add(new PrintableGridCellItem(data.Quantity.ToString(), 4) { bContainsNumeric = true });
						}
                    }

					// The row is added even when no branch put data cells into it.
					lstPrintable.Add(currRow);
				}
			}
			return lstPrintable;
		}

		/// <summary>
		/// Builds the same rows as the ALL_MEDICINE path of getPrintableRowItems, but for the one
		/// top-level group passed in, so it feeds the SecurityTextCalculator in the same way. Every
		/// other mode returns an empty list.
		/// </summary>
		public List<PrintableGridRowItem> getPrintableGridRowItemsFromGroup(bool bShowKeyFromTo, QueryableCollectionViewGroup group)
        {
			List<PrintableGridRowItem> lstPrintable = new List<PrintableGridRowItem>();
			if (StatsDisplay == StatisticsDisplay.ALL_MEDICINE)
            {
				var lstItemsInside = group.Items;

				for (int j = 0; j < lstItemsInside.Count; j++)
				{
					// Εισαγωγή Keyw From To 
					PrintableGridRowItem currRow = new PrintableGridRowItem();
					if (bShowKeyFromTo)
					{
						currRow.printableCells.Add(new PrintableGridCellItem(App.license.Key.Substring(0, 9), 6));
						currRow.printableCells.Add(new PrintableGridCellItem(_fromDate.ToString("dd-MM-yyyy"), 6));
						currRow.printableCells.Add(new PrintableGridCellItem(_toDate.ToString("dd-MM-yyyy"), 6));
					}

					m_securityTextCalculator.AddLicenseKey(App.license.Key);
					m_securityTextCalculator.AddDates();

					var item = lstItemsInside[j] as QueryableCollectionViewGroup;
					currRow.printableCells.Add(new PrintableGridCellItem(item.Name.ToString(), 10));

					var prescMed = (PrescribedMedicinesExt)item.Items[0];
					var barcode = prescMed.Barcode.Trim();
					var printableCell = new PrintableGridCellItem(barcode, 5);
					currRow.printableCells.Add(printableCell);
					m_securityTextCalculator.AddText(barcode);

					foreach (var aggr in item.AggregateResults)
					{
						var strFormattedValue = aggr.FormattedValue != null ? aggr.FormattedValue.ToString().Replace("€", "") : string.Empty;
						currRow.printableCells.Add(new PrintableGridCellItem(strFormattedValue, 5) { bContainsNumeric = true });
						m_securityTextCalculator.AddMoneyValueText(aggr.FormattedValue != null ? aggr.FormattedValue.ToString() : string.Empty);
					}

					var strChanges = getChangesInsideGroup(item);
					currRow.printableCells.Add(new PrintableGridCellItem(strChanges, 5) { bContainsNumeric = true });

					lstPrintable.Add(currRow);
				}
			}

			return lstPrintable;
		}

		/// <summary>
		/// Counts the ancestors of a group. A top-level group gives 0, and a group whose parent is
		/// top-level gives 1.
		/// </summary>
		public int GetGroupLevel(IGroup group)
		{
			int lvl = 0;

			for (var p = group.ParentGroup; p != null; p = p.ParentGroup)
			{
				lvl++;
			}

			return lvl;
		}

		/// <summary>
		/// Reads the footers of the bound columns in display order. Each descendant StackPanel with
		/// horizontal orientation becomes one row with a single cell of width 400. The cell text is
		/// all the TextBlock texts of that panel, each with a space put in front.
		/// </summary>
		public List<PrintableGridRowItem> getPrintableFooterRowItems()
		{
			List<PrintableGridRowItem> lstPrintable = new List<PrintableGridRowItem>();

			var lstColumns = getAllColumns();
			for (int i = 0; i < lstColumns.Count; i++)
			{

				var footer = lstColumns[i].Footer as StackPanel;
				
				if (footer != null)
				{
					var lstStPanels = footer.Children;
					foreach (UIElement elem in lstStPanels)
					{
						var inner_footers = elem.ChildrenOfType<StackPanel>();

						foreach (var inner_footer in inner_footers)
						{
							// Orientation is compared through its enum name, so only panels set to
							// Horizontal become rows.
							if (inner_footer.Orientation.ToString() == "Horizontal")
							{
								var lstTexts = inner_footer.ChildrenOfType<TextBlock>();
								string strContentToBePrinted = string.Empty;
								foreach (var textbox in lstTexts)
								{
									strContentToBePrinted += " " + textbox.Text;
								}

								// Example: the texts "ΣΥΝΟΛΟ: " and "1.234,50 €" join into "
								// ΣΥΝΟΛΟ:  1.234,50 €". Removing the marker, trimming, and
								// removing the commas, dots and euro sign then leaves "123450" for
								// setTzirosValue.
								if(StatsDisplay == StatisticsDisplay.ALL_MEDICINE)
								{
									string[] textsToBeReplaced = new string[] { "ΣΥΝΟΛΟ: " };
									foreach(var str in textsToBeReplaced)
                                    {
										if(strContentToBePrinted.Contains(str))
                                        {
											m_securityTextCalculator.setTzirosValue(strContentToBePrinted.Replace(str, "").Trim().Replace(",", "").Replace(".", "").Replace("€", "").Trim());
											break;
                                        }
                                    }
								}
								else if(strContentToBePrinted.Contains("ΣΥΝΟΛΟ"))
                                {
									m_securityTextCalculator.setTzirosValue(strContentToBePrinted.Replace("ΣΥΝΟΛΟ", "").Trim().Replace(",", "").Replace(".", "").Replace("€", "").Trim());
								}
								var currRow = new PrintableGridRowItem();
								var currCell = new PrintableGridCellItem(strContentToBePrinted, 400);
								currRow.printableCells.Add(currCell);
								lstPrintable.Add(currRow);
							}
						}
					}
				}
			}
			return lstPrintable;
		}

		/// <summary>
		/// Finds the column whose header is the suggested-medicine header. Then, for each item, it
		/// reads the change column: a "ΝΑΙ" value adds the first space-separated word of that
		/// item's suggested-medicine value, and any value other than "ΟΧΙ" or "ΝΑΙ" throws. The
		/// result is the count of non-empty words, as text, and a grid without a change column
		/// gives "0".
		/// </summary>
		public string getChangesInsideGroup(QueryableCollectionViewGroup group)
		{
			var columns = this.getAllColumns();
			int indexOfProtinomeno = -1;

			for (int i = 0; i < group.Items.Count; i++)
            {
				for (int ia = 0; ia < columns.Count; ia++)
				{
					if (columns[ia].Header.ToString() == "ΠΡΟΤΕΙΝΟΜΕΝΟ ΣΚΕΥΑΣΜΑ")
                    {
						indexOfProtinomeno = ia;
						break;
					}
				}
			}

			int nochanges = 0;
			List<string> lstMedsPresc = new List<string>();

			for (int i = 0; i < group.Items.Count; i++)
			{
				for (int ia = 0; ia < columns.Count; ia++)
				{
					if (columns[ia].Header.ToString() == "ΑΛΛΑΓΗ" && columns[ia].GetValueForItem(group.Items[i]).ToString() == "ΟΧΙ")
					{
						nochanges++;
					}
					else if (columns[ia].Header.ToString() == "ΑΛΛΑΓΗ" && columns[ia].GetValueForItem(group.Items[i]).ToString() == "ΝΑΙ")
                    {
						// When the change column holds "ΝΑΙ", the suggested-medicine column must
						// exist. Otherwise the index stays -1 and indexing the column list throws.
						string protino = (string)(object)columns[indexOfProtinomeno].GetValueForItem(group.Items[i]);
						// Example: for the values "ABC 10MG", "ΟΧΙ" and "XYZ", the words "ABC" and
						// "XYZ" are kept, so the result is "2". A suggested value that starts with
						// a space gives an empty word, which the filter below leaves out of the
						// count.
						string katalografoumeno = protino.Split(' ')[0];
						lstMedsPresc.Add(katalografoumeno == null ? "" : katalografoumeno);
					}
					else if (columns[ia].Header.ToString() == "ΑΛΛΑΓΗ")
                    {
						throw new Exception($"Η Στήλη {columns[ia].Header.ToString()}(=ΑΛΛΑΓΗ) δεν περιέχει τις τιμές ΟΧΙ ή ΝΑΙ");
					}
				}
			}

			var modifiedlst = lstMedsPresc.Where(s => s.ToString() != "");
			string strChanges = modifiedlst.Count().ToString();
			return strChanges;
		}

		/// <summary>
		/// Counts the distinct AMKA values among the PrescribedMedicinesExt items of the group and
		/// skips other item types. For example, the AMKAs A, B, A give "2".
		/// </summary>
		public string getPatientsWhoTookItInsideGroup(QueryableCollectionViewGroup group)
		{
			var lstPatients = new List<string>();
			foreach (var item in group.Items)
			{
				if (item is PrescribedMedicinesExt)
				{
					PrescribedMedicinesExt medsExt = (PrescribedMedicinesExt)item;
					if (!lstPatients.Contains(medsExt.PatientAMKA))
					{
						lstPatients.Add(medsExt.PatientAMKA);
					}
				}
			}
			var strNumberOfPatients = lstPatients.Count.ToString();
			return strNumberOfPatients;
		}

		/// <summary>
		/// Only the three medicine statistics modes return aggregates, and every other mode gets an
		/// empty list. Each entry is the caption joined directly to the formatted value with no
		/// separator. A null value leaves the caption alone.
		/// </summary>
		public List<string> getAggregatesOfGroup(QueryableCollectionViewGroup group)
		{
			List<string> lstAggregates = new List<string>();

			if (StatsDisplay != StatisticsDisplay.ALL_MEDICINE && StatsDisplay != StatisticsDisplay.MEDICINE_BY_RETAILPRICE && StatsDisplay != StatisticsDisplay.MEDICINE_BY_QUANTITY)
			{
				return lstAggregates;
			}

			if (group.AggregateResults != null)
			{
				foreach (var agr in group.AggregateResults)
				{
					lstAggregates.Add(agr.Caption + agr.FormattedValue?.ToString());
				}
			}
			return lstAggregates;
		}

		/// <summary>
		/// Expects month text in the form "MM/yyyy". Any other length, or a missing slash at the
		/// third character, leaves both dates unchanged. A null string throws, non-digit parts make
		/// Convert throw FormatException, and a month outside 1 to 12 makes DaysInMonth throw.
		/// </summary>
		public void getDatesFromExecutionMonthText(string strExecutionMonth, ref DateTime fromDate, ref DateTime toDate)
		{
			if(strExecutionMonth.Length != 7 || strExecutionMonth[2] != '/')
            {
				return;
            }

			if (strExecutionMonth.Length == 0)
			{
				return;
			}

			int iMonth = Convert.ToInt32(strExecutionMonth.Substring(0, 2));
			int iYear = Convert.ToInt32(strExecutionMonth.Substring(3, 4));

			// DaysInMonth accounts for leap years, so February of a leap year ends the range on
			// the 29th.
			int iDaysInMonth = System.DateTime.DaysInMonth(iYear, iMonth);

			fromDate = new DateTime(iYear, iMonth, 1);
			toDate = new DateTime(iYear, iMonth, iDaysInMonth);
		}

		

		/// <summary>
		/// Setting null removes the pie type suffix from later titles and file names. Only the
		/// getters called after this take the new type into account.
		/// </summary>
		public void SetExecutedByMedicineType(ExecutedByMedicineType pieType)
		{
			_pieType = pieType;
		}
	}
}
