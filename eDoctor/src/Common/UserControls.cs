/*
 * Gathers small UI helpers: data holders for printable grid rows, combo box entries, referral
 * examinations and treatment protocols; a Telerik pie chart style selector; a converter that
 * spells a euro amount in Greek words; a Page base class that passes page events to a
 * NavigationViewModel; and XAML file name constants. The converter splits the amount into
 * three-digit groups and sends each to a private helper that picks the Greek word forms, so the
 * two methods must change together. PageBase keeps one static flag shared by every page, so the
 * Navigated handler is attached at most once in the process.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using eDoctor.ViewModel;
using System.Windows.Navigation;
using eDoctor.Model;
using Telerik.Windows.Controls;
using System.ServiceModel;
using System.Windows.Media;
using Utilities;

namespace eDoctor.Common
{
    /// <summary>
    /// One row of a printable grid, as an ordered list of cells.
    /// </summary>
    public class PrintableGridRowItem
    {
        public List<PrintableGridCellItem> printableCells { get; set; }

        public PrintableGridRowItem()
        {
            // Starts empty so callers can add cells at once without a null check.
            printableCells = new List<PrintableGridCellItem>();
        }
    }
    /// <summary>
    /// One printable cell: its text, its width and two flags that start false and are left for the
    /// caller to set.
    /// </summary>
    public class PrintableGridCellItem
    {
        public string strColumnValue { get; set; }
        public int iCellWidth { get; set; }
        public bool bContainsNumeric { get; set; }
        public bool IsDecimal { get; set; }
        public PrintableGridCellItem(string strColumnValue, int iCellWidth)
        {
            this.strColumnValue = strColumnValue;
            this.iCellWidth = iCellWidth;
            this.bContainsNumeric = false;
            this.IsDecimal = false;
        }
    }

    /// <summary>
    /// Pairs an integer ID with a display Name for combo box items.
    /// </summary>
    public class ComboBoxData
    {
        public ComboBoxData(int _id, string _name)
        {
            ID = _id;
            Name = _name;
        }

        public int ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Adds a category text and a number of copies to a ReferralExamination.
    /// </summary>
    public class ReferralExaminationExt {
        public ReferralExamination referralExam { get; set; }
        public string referralExaminationCategory { get; set; }
        public int ExamNumberOfCopies { get; set; }
        public ReferralExaminationExt() {
        }
    }

    public class MedTreatmentProtocol
    {
        public string Name { get; set; }
        public string DrasticSubstance { get; set; }
        public MedTreatmentProtocol()
        {
            
        }
    }


    /// <summary>
    /// Picks each pie slice's fill from the MedicineTypeAll code of its ExecutedByMedicineType data
    /// item.
    /// </summary>
    public class MedicineTypeSliceSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var dataPoint = item as Telerik.Charting.PieDataPoint;
            if (dataPoint == null)
            {
                // Items that are not pie points, or whose data is of another type, get a null
                // style.
                return null;
            }
            var sliceItem = dataPoint.DataItem as MedicinesStatisticsViewModel.ExecutedByMedicineType;
            if (sliceItem == null)
            {
                return null;
            }
            var style = new Style();
            style.TargetType = typeof(System.Windows.Shapes.Path);
            // Black is the fallback for any code other than the four matched below; Equals is
            // exact and case-sensitive, so "g" stays black.
            SolidColorBrush sliceBrush = new SolidColorBrush(Colors.Black);
            if (sliceItem.MedicineTypeAll.Equals("G"))
            {
                sliceBrush = new SolidColorBrush(Colors.Red);
            } else if (sliceItem.MedicineTypeAll.Equals("R"))
            {
                sliceBrush = new SolidColorBrush(Colors.LightBlue);
            } else if (sliceItem.MedicineTypeAll.Equals("Z"))
            {
                sliceBrush = new SolidColorBrush(Colors.Green);
            } else if (sliceItem.MedicineTypeAll.Equals("O"))
            {
                sliceBrush = new SolidColorBrush(Colors.Yellow);
            }
            // The setter uses Shape.FillProperty, which applies here because Path derives from
            // Shape.
            style.Setters.Add(new Setter(System.Windows.Shapes.Shape.FillProperty, sliceBrush));
            return style;
        }
    }

    public static class NumberToGreekDescriptionConverter
    {
        public static string ConvertToFullDescription(double dEuros)
        {
            // The limit keeps the amount within three three-digit groups, so div never passes 2
            // and divOut, with three entries, is never overrun.
            if (dEuros > 999999999)
            {
                return "";
            }
            // Exactly 100 gets its own phrase; the general path would use the hundreds form
            // Εκατόν.
            if (dEuros == 100)
            {
                return "Εκατό Ευρώ";
            }
            string[] divOut = { "", "Χιλιάδες", "Εκατομύρια" };
            int div = 0;
            double dAbs = Math.Abs(dEuros);

            int euros = (int)(dEuros);
            // Cents are the fraction times 100, rounded by Convert.ToInt32, which rounds a tie to
            // the even number.
            int imerades = Convert.ToInt32((dAbs - euros) * 100);

            string strDescription = "";
            // Rounding can reach 100 cents: 2.999 gives 99.9, rounded to 100, which carries into 3
            // euros and 0 cents.
            if (imerades == 100)
            {
                euros++;
                imerades = 0;
            }
            // With both parts zero the next branch adds nothing, so the zero phrase is returned.
            if (euros == 0 && imerades == 0)
            {
                strDescription = "Μηδέν Ευρώ";
            }
            if (euros == 0)
            {
                // Below one euro only cents are named: 0.25 gives Είκοσι Πέντε Λεπτά, and a single
                // cent uses the singular.
                if (imerades > 1)
                {
                    strDescription = dHandleGroup(imerades, div);
                    strDescription += " Λεπτά";
                }
                else if (imerades == 1)
                {
                    strDescription = "Ένα Λεπτό";
                }
            }
            if (euros > 0)
            {
                // Takes three-digit groups from the lowest up and prepends each, with div marking
                // units, thousands or millions. For 1234.56 the first pass writes Διακόσια Τριάντα
                // Τέσσερα, the second prepends Χίλια, and the result is Χίλια Διακόσια Τριάντα
                // Τέσσερα Ευρώ και Πενήντα Έξι Λεπτά.
                while (euros > 0)
                {
                    int intGroup = euros % 1000;
                    euros = euros / 1000;
                    // A group equal to 1 takes a fixed singular phrase at each level instead of
                    // the plural pattern below.
                    if (intGroup == 1 && div == 0)
                    {
                        strDescription = " Ένα " + strDescription;
                    }
                    if (intGroup == 1 && div == 1)
                    {
                        strDescription = "Χίλια " + strDescription;
                    }
                    if (intGroup == 1 && div == 2)
                    {
                        strDescription = "Ένα Εκατομύριο " + strDescription;
                    }
                    // Zero groups are skipped but div still advances, so 2,000,000 names only the
                    // millions group.
                    if (intGroup != 0 && intGroup != 1)
                    {
                        strDescription = dHandleGroup(intGroup, div) + " " + divOut[div] + " " + strDescription;
                    }
                    div = div + 1;
                }
                // TrimEnd removes the spaces left by the empty divOut entry before the currency
                // word is added.
                strDescription = strDescription.TrimEnd() + " Ευρώ";
                if (imerades == 1)
                {
                    strDescription = strDescription.TrimEnd() + " και Ένα Λεπτό";
                }
                if (imerades > 1)
                {
                    // Cents always use the unit-level forms (div 0).
                    strDescription = strDescription.TrimEnd() + " και " + dHandleGroup(imerades, 0) + " Λεπτά";
                }
            }
            return strDescription;
        }

        /// <summary>
        /// Spells 0 to 999 in Greek; iThousand 1 selects the forms used before Χιλιάδες, such as
        /// Τρεις and Διακόσιες, instead of Τρία and Διακόσια.
        /// </summary>
        private static string dHandleGroup(int intValue, int iThousand)
        {
            string[] aUnits = { "", "Μία", "Δύο", "Τρεις", "Τέσσερις", "Πέντε", "Έξι",
    "Επτά", "Οκτώ", "Εννέα", "Δέκα", "Έντεκα", "Δώδεκα", "Δεκατρία", "Δεκατέσσερα",
    "Δεκαπέντε", "Δεκαέξι", "Δεκαεπτά", "Δεκαοκτώ", "Δεκαεννέα", "Είκοσι" };
            string[] aThousUnits = { "", "Ένα", "Δύο", "Τρία", "Τέσσερα", "Πέντε", "Έξι",
    "Επτά", "Οκτώ", "Εννέα", "Δέκα", "Έντεκα", "Δώδεκα", "Δεκατρία", "Δεκατέσσερα",
    "Δεκαπέντε", "Δεκαέξι", "Δεκαεπτά", "Δεκαοκτώ", "Δεκαεννέα", "Είκοσι" };
            string[] aTens = { "", "", "Είκοσι", "Τριάντα", "Σαράντα", "Πενήντα", "Εξήντα", "Εβδομήντα", "Ογδόντα", "Ενενήντα" };
            string[] aHundreds = { "", "Εκατόν", "Διακόσια", "Τριακόσια", "Τετρακόσια", "Πεντακόσια", "Εξακόσια", "Επτακόσια", "Οκτακόσια", "Εννιακόσια" };
            string[] aThousHundreds = { "", "Εκατό", "Διακόσιες", "Τριακόσιες", "Τετρακόσιες", "Πεντακόσιες", "Εξακόσιες", "Επτακόσιες", "Οκτακόσιες", "Εννιακόσιες" };

            int temp = intValue / 100;
            intValue = intValue % 100;
            string strValue = "";
            if (temp > 0)
            {
                if (iThousand != 1)
                {
                    strValue = aHundreds[temp] + " ";
                }
                else
                {
                    strValue = aThousHundreds[temp] + " ";
                }
            }
            // Values 0 to 20 come straight from the tables; larger values are built from tens plus
            // units.
            if (intValue < 21)
            {
                if (iThousand != 1)
                {
                    strValue += aThousUnits[intValue];
                }
                else
                {
                    strValue += aUnits[intValue];
                }

            }
            else if (intValue <= 99)
            {
                temp = intValue / 10;
                intValue = intValue % 10;
                if (temp > 0)
                {
                    strValue = strValue.TrimEnd() + " " + aTens[temp];
                }
                // A units digit of 0 also reaches the else branch and appends aUnits[0], an empty
                // string, whose stray space the final Trim removes.
                if (intValue > 0 && iThousand != 1)
                {
                    strValue = strValue + " " + aThousUnits[intValue];
                }
                else
                {
                    strValue = strValue + " " + aUnits[intValue];
                }
            }
            return strValue.Trim();
        }
    }

    /// <summary>
    /// Passes Loaded, Unloaded and navigation events to the page's DataContext when it is a
    /// NavigationViewModel; other data contexts are ignored.
    /// </summary>
    public class PageBase : Page
    {
        /// <summary>
        /// Static, so shared by all pages: once any page attaches the Navigated handler, no later
        /// page attaches another.
        /// </summary>
        private static bool addNavigatedToEvent = true;

        public PageBase()
        {
            Loaded += (sender, e) =>
            {
                NavigationViewModel vm;
                vm = (sender as PageBase).DataContext as NavigationViewModel;
                if (vm != null)
                {
                    vm.OnPageLoaded(sender, e);
                }

                // NavigationService may be null when the page is not hosted for navigation;
                // attaching then waits for a later load.
                if (NavigationService != null && addNavigatedToEvent)
                {
                    NavigationService.Navigated += (s, navargs) =>
                    {
                        // The handler acts on the page being navigated to, not the one that
                        // attached it, so one subscription serves every PageBase shown by that
                        // service.
                        PageBase pb = navargs.Content as PageBase;
                        if (pb != null)
                        {
                            NavigationViewModel nvm;
                            nvm = pb.DataContext as NavigationViewModel;
                            if (nvm != null)
                            {
                                nvm.OnNavigatedTo(s, navargs);
                            }
                        }
                    };
                    // Cleared only after attaching, so a load without a NavigationService does not
                    // use up the single subscription.
                    addNavigatedToEvent = false;
                }
            };

            Unloaded += (sender, e) =>
            {
                NavigationViewModel vm;
                vm = (sender as PageBase).DataContext as NavigationViewModel;
                if (vm != null)
                {
                    vm.OnPageUnLoaded(sender, e);
                }
            };
        }
    }

    /// <summary>
    /// XAML view file names held as string constants.
    /// </summary>
    public sealed class Pages
    {
        public const string HOME = "MainWindow.xaml";
        public const string PATIENT_SEARCH = "PatientsView.xaml";
        public const string PATIENT_RECORD = "PatientRecordView.xaml";
        public const string E_DIAGNOSI = "BrowserView.xaml";
        public const string E_DAPI = "VisitsView.xaml";
        public const string Register_DAPI = "RegisterDapy.xaml";
        public const string MEDICINES_STATISTICS = "MedicinesStatisticsView.xaml";
        public const string EXAMINATION_SEARCH = "SearchExaminationsView.xaml";
        public const string SETTINGS = "SettingsView.xaml";
        public const string SINGLE_VISIT_MANAGE = "SingleVisitView.xaml";
        public const string SEARCHES = "SearchesView.xaml";
        public const string WORKING_AREA = "WorkingAreaView.xaml";
        public const string RENAVIGATION_PAGE = "RenavigationView.xaml";
    }
}
