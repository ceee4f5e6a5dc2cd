/*
 * Holds the Visibility of each element of a statistics view: a columns panel, a month selection
 * option, a group-by-for-print button, the main grid, seven further grids and a pie chart.
 * setControlVisibility takes a MedicinesStatisticsViewModel.StatisticsDisplay value, shows that
 * display's own element, collapses the columns panel and hides the other grids; Reset turns nearly
 * everything back to Visible. The consumables grid's hidden state depends on
 * App.AllowConsumableTreatment, read anew on each call. Setters just store a field and raise no
 * change event, so a bound view sees new values only when it reads them again.
 */
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace eDoctor.ViewModel
{
    public class VisibilityManager
    {
        /// <summary>
        /// Like every Visibility field here, this starts as Visible, the enum's zero value, so a
        /// new instance shows every element until Reset or setControlVisibility runs.
        /// </summary>
        private Visibility _VisibleColumnsPanel  ;
        /// <summary>
        /// setControlVisibility only ever moves this from Visible to Collapsed, and only Reset
        /// makes it Visible again; a Hidden value set from outside passes through every branch
        /// unchanged.
        /// </summary>
        public Visibility ColumnsPanelVisibility
        {
            get { return _VisibleColumnsPanel; }
            set { _VisibleColumnsPanel = value; }
        }

        private Visibility _VisibleMonthSelectionOption;
        /// <summary>
        /// Every display except REFERRALS and PIECHART makes this Visible, while those two set it
        /// Hidden; after them, Reset or any other display brings it back.
        /// </summary>
        public Visibility VisibleMonthSelectionOption
        {
            get { return _VisibleMonthSelectionOption; }
            set { _VisibleMonthSelectionOption = value; }
        }


        public Visibility _GroupByForPrintButtonVisibility;
        /// <summary>
        /// Reset also makes this Visible, so it stays shown after Reset until a display other than
        /// ALL_MEDICINE is chosen.
        /// </summary>
        public Visibility GroupByForPrintButtonVisibility
        {
            get { return _GroupByForPrintButtonVisibility; }
            set { _GroupByForPrintButtonVisibility = value; }
        }


        private Visibility _MainGridVisibility;
        /// <summary>
        /// Only ALL_MEDICINE and Reset make the main grid Visible; every other display sets it
        /// Hidden, which keeps its layout space.
        /// </summary>
        public Visibility MainGridVisibility
        {
            get { return _MainGridVisibility; }
            set { _MainGridVisibility = value; }
        }
        
        /// <summary>
        /// Each grid property from here to PieChartVisibility belongs to one StatisticsDisplay
        /// value: that value's branch makes it Visible and the other branches set it Hidden, with
        /// the consumables grid as the exception.
        /// </summary>
        private Visibility _ByRetailPriceGridVisibility;
        public Visibility ByRetailPriceGridVisibility
        {
            get { return _ByRetailPriceGridVisibility; }
            set { _ByRetailPriceGridVisibility = value; }
        }

        private Visibility _BySoldQuantityGridVisibility;
        public Visibility BySoldQuantityGridVisibility
        {
            get { return _BySoldQuantityGridVisibility; }
            set { _BySoldQuantityGridVisibility = value; }
        }

        private Visibility _ByMedChangeGridVisibility;
        public Visibility ByMedChangeGridVisibility
        {
            get { return _ByMedChangeGridVisibility; }
            set { _ByMedChangeGridVisibility = value; }
        }

        private Visibility _ByPrescriptionsAnalyticGridVisibility;
        public Visibility ByPrescriptionsAnalyticGridVisibility
        {
            get { return _ByPrescriptionsAnalyticGridVisibility; }
            set { _ByPrescriptionsAnalyticGridVisibility = value; }
        }

        /// <summary>
        /// Outside PRESCRIPTIONS_CONSUMABLES this grid is Hidden when App.AllowConsumableTreatment
        /// is true and Collapsed when it is false, and Reset leaves it that way instead of making
        /// it Visible.
        /// </summary>
        private Visibility _ByPrescriptionsConsumablesGridVisibility;
        public Visibility ByPrescriptionsConsumablesGridVisibility
        {
            get { return _ByPrescriptionsConsumablesGridVisibility; }
            set { _ByPrescriptionsConsumablesGridVisibility = value; }
        }

        private Visibility _ByPatientGridVisibility;
        public Visibility ByPatientGridVisibility
        {
            get { return _ByPatientGridVisibility; }
            set { _ByPatientGridVisibility = value; }
        }

        private Visibility _ByReferralsGridVisibility;
        public Visibility ByReferralsGridVisibility {
            get { return _ByReferralsGridVisibility; }
            set { _ByReferralsGridVisibility = value; }
        }

        private Visibility _PieChartVisibility;
        /// <summary>
        /// Shown only by PIECHART and by Reset; the PIECHART branch hides every grid, the main one
        /// included.
        /// </summary>
        public Visibility PieChartVisibility {
            get { return _PieChartVisibility; }
            set { _PieChartVisibility = value; }
        }

        /// <summary>
        /// Starts true, has no setter, and no member here writes the field, so CanExport always
        /// returns true.
        /// </summary>
        private bool _CanExport = true;
        public bool CanExport
        {
            get { return _CanExport; }
        }

        /// <summary>
        /// Compares statsDisplay with eight StatisticsDisplay values in turn and runs the first
        /// matching branch; any other value leaves every property as it was.
        /// </summary>
        public void setControlVisibility(MedicinesStatisticsViewModel.StatisticsDisplay statsDisplay)
        {
            // ALL_MEDICINE is the only display that shows the group-by-for-print button; every other
            // branch hides it.
            if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
            {
                // The != test only skips rewriting a value already in place; because the setter
                // just stores the field, the outcome equals an unconditional assignment.
                if (MainGridVisibility != Visibility.Visible)
                {
                    MainGridVisibility = Visibility.Visible;
                }
                // Only a Visible panel is changed, and to Collapsed so it gives up its layout
                // space; a panel already Hidden stays Hidden, still holding its space.
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                if (GroupByForPrintButtonVisibility != Visibility.Visible)
                {
                    GroupByForPrintButtonVisibility = Visibility.Visible;
                }
                if (VisibleMonthSelectionOption != Visibility.Visible)
                {
                    VisibleMonthSelectionOption = Visibility.Visible;
                }


                // Hidden, unlike Collapsed, keeps each element in layout, reserving its space,
                // while not drawing it.
                ByRetailPriceGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                // Read on every call: true gives Hidden, keeping the grid's space, and false gives
                // Collapsed, taking none. The cast needs Application.Current to be this program's
                // App; another type throws InvalidCastException and null throws
                // NullReferenceException.
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                ByPatientGridVisibility = Visibility.Hidden;
                ByReferralsGridVisibility = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }

            else if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
            {
                // Example, right after Reset with AllowConsumableTreatment false: this grid is
                // already Visible so it is left alone, the columns panel goes from Visible to
                // Collapsed, month selection stays Visible, the group button and the main, retail,
                // change, analytic, patient, referral and pie elements become Hidden, and
                // consumables becomes Collapsed.
                if (BySoldQuantityGridVisibility != Visibility.Visible)
                {
                    BySoldQuantityGridVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                if (VisibleMonthSelectionOption != Visibility.Visible)
                {
                    VisibleMonthSelectionOption = Visibility.Visible;
                }
                // From here on each property is overwritten unconditionally, so it ends in the
                // same state whatever display came before.
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                ByRetailPriceGridVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                ByPatientGridVisibility = Visibility.Hidden;
                ByReferralsGridVisibility = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }

            else if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
            {
                if (ByRetailPriceGridVisibility != Visibility.Visible)
                {
                    ByRetailPriceGridVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                if (VisibleMonthSelectionOption != Visibility.Visible)
                {
                    VisibleMonthSelectionOption = Visibility.Visible;
                }
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                ByPatientGridVisibility = Visibility.Hidden;
                ByReferralsGridVisibility = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }

            else if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_CHANGED_BY_PHARMACIST)
            {
                if (ByMedChangeGridVisibility != Visibility.Visible)
                {
                    ByMedChangeGridVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                if (VisibleMonthSelectionOption != Visibility.Visible)
                {
                    VisibleMonthSelectionOption = Visibility.Visible;
                }
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByRetailPriceGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                ByPatientGridVisibility = Visibility.Hidden;
                ByReferralsGridVisibility = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }

            else if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.PRESCRIPTIONS_ANALYTIC)
            {
                if (ByPrescriptionsAnalyticGridVisibility != Visibility.Visible)
                {
                    ByPrescriptionsAnalyticGridVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                if (VisibleMonthSelectionOption != Visibility.Visible)
                {
                    VisibleMonthSelectionOption = Visibility.Visible;
                }
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByRetailPriceGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                ByPatientGridVisibility = Visibility.Hidden;
                ByReferralsGridVisibility = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }

            else if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.PRESCRIPTIONS_CONSUMABLES)
            {
                // The only branch that ignores AllowConsumableTreatment: the consumables grid
                // becomes Visible even when the flag is false and it would otherwise be Collapsed.
                if (ByPrescriptionsConsumablesGridVisibility != Visibility.Visible)
                {
                    ByPrescriptionsConsumablesGridVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                if (VisibleMonthSelectionOption != Visibility.Visible)
                {
                    VisibleMonthSelectionOption = Visibility.Visible;
                }
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByRetailPriceGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                ByPatientGridVisibility = Visibility.Hidden;
                ByReferralsGridVisibility = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }

            else if (statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.PRESCRIPTIONS_BY_PATIENT)
            {
                if (ByPatientGridVisibility != Visibility.Visible)
                {
                    ByPatientGridVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                if (VisibleMonthSelectionOption != Visibility.Visible)
                {
                    VisibleMonthSelectionOption = Visibility.Visible;
                }
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                ByRetailPriceGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                ByReferralsGridVisibility = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }
            else if(statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.REFERRALS)
            {
                // REFERRALS and PIECHART skip the month-selection check and set it Hidden further
                // down, so neither shows month selection.
                if (ByReferralsGridVisibility != Visibility.Visible)
                {
                    ByReferralsGridVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByRetailPriceGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPatientGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                // Hidden, not Collapsed, so the month selection keeps its layout space; the next
                // grid display turns it back to Visible.
                VisibleMonthSelectionOption = Visibility.Hidden;
                PieChartVisibility = Visibility.Hidden;
            }
            else if(statsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.PIECHART)
            {
                // Example, coming from REFERRALS with AllowConsumableTreatment true: the pie chart
                // goes from Hidden to Visible, the columns panel, already collapsed by REFERRALS,
                // is left alone, month selection and the referrals grid become Hidden, and
                // consumables becomes Hidden.
                if(PieChartVisibility != Visibility.Visible)
                {
                    PieChartVisibility = Visibility.Visible;
                }
                if (ColumnsPanelVisibility == Visibility.Visible)
                {
                    ColumnsPanelVisibility = Visibility.Collapsed;
                }
                GroupByForPrintButtonVisibility = Visibility.Hidden;
                MainGridVisibility = Visibility.Hidden;
                BySoldQuantityGridVisibility = Visibility.Hidden;
                ByRetailPriceGridVisibility = Visibility.Hidden;
                ByMedChangeGridVisibility = Visibility.Hidden;
                ByPatientGridVisibility = Visibility.Hidden;
                ByPrescriptionsAnalyticGridVisibility = Visibility.Hidden;
                ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
                VisibleMonthSelectionOption = Visibility.Hidden;
                ByReferralsGridVisibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Sets every element Visible at once, all grids and the pie chart together, except the
        /// consumables grid, which gets the same flag-based Hidden or Collapsed as in the branches;
        /// this is the only way the columns panel becomes Visible again.
        /// </summary>
        public void Reset()
        {
            ColumnsPanelVisibility = Visibility.Visible;
            VisibleMonthSelectionOption = Visibility.Visible;
            GroupByForPrintButtonVisibility = Visibility.Visible;
            MainGridVisibility = Visibility.Visible;
            ByRetailPriceGridVisibility = Visibility.Visible;
            BySoldQuantityGridVisibility = Visibility.Visible;
            ByMedChangeGridVisibility = Visibility.Visible;
            ByPrescriptionsAnalyticGridVisibility = Visibility.Visible;
            // After Reset the consumables grid is not Visible; only PRESCRIPTIONS_CONSUMABLES
            // makes it Visible again.
            ByPrescriptionsConsumablesGridVisibility = ((App)App.Current).AllowConsumableTreatment ? Visibility.Hidden : Visibility.Collapsed;
            ByPatientGridVisibility = Visibility.Visible;
            ByReferralsGridVisibility = Visibility.Visible;
            PieChartVisibility = Visibility.Visible;
        }
    }
}
