/*
 * Keeps nine boolean filter flags, one for each pair of a fixed producer name and a statistics
 * display, and gives access to them only through that pair. A caller writes a flag with
 * setProducerFilter, reads it back with getProducerFilter using the same name and display, and can
 * turn every flag off with ClearAllFilters. Both accessors map the pair onto a field through the
 * same nested if chains, so the chains must stay in step: a field wired into one method but not
 * the other would either never be read or never be set. The flags live only on the instance, so
 * two managers hold independent filter states.
 */
using eDoctor.ViewModel;

namespace eDoctor.Common
{
    /// <summary>
    /// Stores an on or off filter flag for each of three fixed producers in each of three
    /// statistics views, nine flags in all, every one starting off.
    /// </summary>
    public class ProducerFilterManager
    {
        /// <summary>
        /// Producer names are matched exactly and case-sensitively against these constants.
        /// </summary>
        const string MedochemieCompany = "MEDOCHEMIE HELLAS";
        const string HelpCompany = "HELP";
        const string RafarmCompany = "RAFARM";
        /// <summary>
        /// Fields are grouped by producer, and the suffix names the display each one serves:
        /// AllMedicine for ALL_MEDICINE, ByQuantity for MEDICINE_BY_QUANTITY and ByRetailPrice for
        /// MEDICINE_BY_RETAILPRICE.
        /// </summary>
        private bool _bProducerMEDOCHEMIEFilteringActivatedAllMedicine = false;
        private bool _bProducerMEDOCHEMIEFilteringActivatedByQuantity = false;
        private bool _bProducerMEDOCHEMIEFilteringActivatedByRetailPrice = false;

        private bool _bProducerHELPFilteringActivatedAllMedicine = false;
        private bool _bProducerHELPFilteringActivatedByQuantity = false;
        private bool _bProducerHELPFilteringActivatedByRetailPrice = false;

        private bool _bProducerRAFARMFilteringActivatedAllMedicine = false;
        private bool _bProducerRAFARMFilteringActivatedByQuantity = false;
        private bool _bProducerRAFARMFilteringActivatedByRetailPrice = false;


        /// <summary>
        /// Returns false for any other producer or display, so unknown combinations always read as
        /// unfiltered.
        /// </summary>
        public bool getProducerFilter(string Producer, MedicinesStatisticsViewModel.StatisticsDisplay statisticsDisplay)
        {
            // Starting at false is what makes every unmatched producer or display fall through to
            // the unfiltered answer; no branch throws.
            bool bResult = false;

            // String == compares values ordinally, so "Help" or "HELP " with a trailing space
            // matches none of the constants, and a null Producer also matches none and yields
            // false.
            if (Producer == MedochemieCompany)
            {
                if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                {
                    bResult = this._bProducerMEDOCHEMIEFilteringActivatedAllMedicine;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                {
                    bResult = this._bProducerMEDOCHEMIEFilteringActivatedByRetailPrice;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                {
                    bResult = this._bProducerMEDOCHEMIEFilteringActivatedByQuantity;
                }
            }
            else if (Producer == HelpCompany)
            {
                if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                {
                    bResult = this._bProducerHELPFilteringActivatedAllMedicine;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                {
                    bResult = this._bProducerHELPFilteringActivatedByRetailPrice;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                {
                    bResult = this._bProducerHELPFilteringActivatedByQuantity;
                }
            }
            else if (Producer == RafarmCompany)
            {
                // Example: getProducerFilter("RAFARM", MEDICINE_BY_QUANTITY) fails the first two
                // producer tests, enters this branch, fails the ALL_MEDICINE and retail price
                // tests, and returns the RAFARM quantity field.
                if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                {
                    bResult = this._bProducerRAFARMFilteringActivatedAllMedicine;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                {
                    bResult = this._bProducerRAFARMFilteringActivatedByRetailPrice;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                {
                    bResult = this._bProducerRAFARMFilteringActivatedByQuantity;
                }
            }

            // A single exit point returns either the matched field or the initial false.
            return bResult;
        }

        /// <summary>
        /// A producer or display outside the known set is ignored without an error, so a later get
        /// still returns false.
        /// </summary>
        public void setProducerFilter(bool bValue, string Producer, MedicinesStatisticsViewModel.StatisticsDisplay statisticsDisplay)
        {
            // Each display is stored separately, so set(true, "HELP", ALL_MEDICINE) followed by
            // get("HELP", MEDICINE_BY_QUANTITY) still returns false.
            if (Producer == MedochemieCompany)
            {
                if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                {
                    this._bProducerMEDOCHEMIEFilteringActivatedAllMedicine = bValue;
                    // The branches are mutually exclusive, so these returns only skip the
                    // remaining tests; an unmatched pair reaches the end of the method with no
                    // field changed.
                    return;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                {
                    this._bProducerMEDOCHEMIEFilteringActivatedByRetailPrice = bValue;
                    return;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                {
                    this._bProducerMEDOCHEMIEFilteringActivatedByQuantity = bValue;
                    return;
                }
            }
            else if (Producer == HelpCompany)
            {
                if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                {
                    this._bProducerHELPFilteringActivatedAllMedicine = bValue;
                    return;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                {
                    this._bProducerHELPFilteringActivatedByRetailPrice = bValue;
                    return;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                {
                    this._bProducerHELPFilteringActivatedByQuantity = bValue;
                    return;
                }
            }
            else if (Producer == RafarmCompany)
            {
                // The same name comparison as in getProducerFilter applies here, so a producer
                // must be spelled exactly as the constant for both the write and the later read to
                // reach the same field.
                if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.ALL_MEDICINE)
                {
                    this._bProducerRAFARMFilteringActivatedAllMedicine = bValue;
                    return;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_RETAILPRICE)
                {
                    this._bProducerRAFARMFilteringActivatedByRetailPrice = bValue;
                    return;
                }
                else if (statisticsDisplay == MedicinesStatisticsViewModel.StatisticsDisplay.MEDICINE_BY_QUANTITY)
                {
                    this._bProducerRAFARMFilteringActivatedByQuantity = bValue;
                    return;
                }
            }
        }

        /// <summary>
        /// Resets all nine flags to off, the same state as a new instance.
        /// </summary>
        public void ClearAllFilters()
        {
            // Every field declared above must also be reset here; a flag left out of this list
            // would keep its value across ClearAllFilters while new instances started with it off.
            _bProducerMEDOCHEMIEFilteringActivatedAllMedicine = false;
            _bProducerMEDOCHEMIEFilteringActivatedByQuantity = false;
            _bProducerMEDOCHEMIEFilteringActivatedByRetailPrice = false;

            _bProducerHELPFilteringActivatedAllMedicine = false;
            _bProducerHELPFilteringActivatedByQuantity = false;
            _bProducerHELPFilteringActivatedByRetailPrice = false;

            _bProducerRAFARMFilteringActivatedAllMedicine = false;
            _bProducerRAFARMFilteringActivatedByQuantity = false;
            _bProducerRAFARMFilteringActivatedByRetailPrice = false;
        }
    }
}
