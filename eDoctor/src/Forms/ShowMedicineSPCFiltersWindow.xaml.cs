/*
 * Shows the filters of one medicine whose code is active now, in a dialog that the OK button
 * closes with a true result. All the work happens in the constructor. It opens the data context's
 * connection, labels the medicine and then walks its filters. A filter is added as it stands when
 * it names one code or no code text. When it lists codes only as comma-separated text, one copy is
 * added per active code looked up through MDICD10Repository. The connection is closed in a finally
 * block once filling ends or fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using CommonServiceLocator;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;
using System.Text.RegularExpressions;

namespace eDoctor.Forms
{
    /// <summary>
    /// Interaction logic for ShowMedicineSPCFiltersWindow.xaml
    /// </summary>
    public partial class ShowMedicineSPCFiltersWindow : Window, INotifyPropertyChanged
    {
        private List<MDMedicineSPCFilter> _SpcFiltersList; 
        private MDMedicine _MDMedicine;
        
        public List<MDMedicineSPCFilter> SpcFiltersList
        {
            get { return _SpcFiltersList; }
            set { _SpcFiltersList = value; }
        }
 
        public MDMedicine MDMedicine
        {
            get { return _MDMedicine; }
            set
            {
                _MDMedicine = value;
                RaisePropertyChanged("MDMedicine");
            }
        }

        public ShowMedicineSPCFiltersWindow(MDMedicine mdMedicine)
        {
            InitializeComponent();
            SpcFiltersList = new List<MDMedicineSPCFilter>();
            this.DataContext = this;
            // The context comes from the service locator and is cast to EDoctorContext to reach
            // its connection. The cast sits before the try, so any other context type makes the
            // constructor throw. The connection stays open for the lookups in the loop.
            IDataContext dataContext = ServiceLocator.Current.GetInstance<IDataContext>();
            ((EDoctorContext)dataContext).Connection.Open();
            this.MDMedicine = mdMedicine;
            // mdMedicine must not be null, because it is read here outside the try.
            txtMedicineDescription.Content = "Φάρμακο: " + mdMedicine.CommercialName + " " + mdMedicine.FormCode + " " + mdMedicine.Content + " " + mdMedicine.PackageForm + " (Barcode: " + mdMedicine.Barcode + ")";
            MDICD10Repository MDICD10Repository = new MDICD10Repository(dataContext);
            try
            {
                foreach (var spc in MDMedicine.MDMedicineSPCFilters)
                {
                    // A filter is kept as it stands when it already has an MDICD10ID or has no
                    // code text. It is then dropped only when its attached MDICD10 exists and is
                    // not active.
                    if (spc.MDICD10ID != null || spc.MDICD10IDstr == null || spc.MDICD10IDstr == "")
                    {
                        if (spc.MDICD10 == null || isActiveICD10(spc.MDICD10))
                        {
                            SpcFiltersList.Add(spc);
                        }
                    }
                    else if (spc.MDICD10IDstr != null && spc.MDICD10IDstr != "")
                    {
                        // This branch runs only when MDICD10ID is null and the text is non-empty.
                        // The parts are not trimmed, but int.TryParse accepts surrounding white
                        // space. So "12, 34" gives 12 and 34, and with both codes active the one
                        // filter becomes two rows.
                        string[] Str_ICD10_MDICD10 = Regex.Split(spc.MDICD10IDstr, ",");
                        foreach (string icd in Str_ICD10_MDICD10)
                        {
                            // A part that is not an integer (an empty one between two commas,
                            // say) names no code and is skipped; a failing lookup ends all
                            // filling at the catch below, with rows so far kept.
                            int icd10Id;
                            MDICD10 icd10 = int.TryParse(icd, out icd10Id) ? MDICD10Repository.GetByICD10Id(icd10Id) : null;
                            if (icd10 != null && isActiveICD10(icd10))
                            {
                                // Each row is a new filter that copies the source's fields, ID
                                // included. Rows from one source therefore share an ID and differ
                                // only in MDICD10 and MDICD10ID.
                                MDMedicineSPCFilter mDMedicineSPCFilter = new MDMedicineSPCFilter();

                                if (spc.MDSex != null)
                                {
                                    // MDSex is rebuilt with only Name and ID rather than shared
                                    // with the source filter.
                                    mDMedicineSPCFilter.MDSex = new MDSex
                                    {
                                        Name = spc.MDSex.Name,
                                        ID = spc.MDSex.ID,
                                    };
                                }

                                mDMedicineSPCFilter.MDSexID = spc.MDSexID;
                                mDMedicineSPCFilter.MDSpecialtyID = spc.MDSpecialtyID;
                                mDMedicineSPCFilter.MedicalLimitDays = spc.MedicalLimitDays;
                                mDMedicineSPCFilter.AgeFrom = spc.AgeFrom;
                                mDMedicineSPCFilter.AgeTo = spc.AgeTo;
                                mDMedicineSPCFilter.WeightFrom = spc.WeightFrom;
                                mDMedicineSPCFilter.WeightTo = spc.WeightTo;
                                mDMedicineSPCFilter.ID = spc.ID;
                                mDMedicineSPCFilter.InsertDate = spc.InsertDate;
                                mDMedicineSPCFilter.Quantity = spc.Quantity;
                                mDMedicineSPCFilter.Threshold = spc.Threshold;
                                mDMedicineSPCFilter.TotalQuantity = spc.TotalQuantity;
                                mDMedicineSPCFilter.UpdateDate = spc.UpdateDate;

                                mDMedicineSPCFilter.MDICD10 = icd10;
                                mDMedicineSPCFilter.MDICD10ID = icd10.ID;
                                SpcFiltersList.Add(mDMedicineSPCFilter);
                            }
                        }

                    }

                }
            }
            catch (Exception)
            {
                // The message replaces the exception, and rows added before the failure stay in
                // the list.
                MessageBox.Show("Δεν ήταν δυνατή η πλήρης φόρτωση των φίλτρων.", "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                ((EDoctorContext)dataContext).Connection.Close();
            }


        }

        /// <summary>
        /// The rule is the same as in the examination window: a code is active from StartDate on
        /// and before EndDate, with no end when EndDate is null. It is used both for codes already
        /// on a filter and for looked-up codes.
        /// </summary>
        public bool isActiveICD10(MDICD10 icd10)
        {
            if (icd10.StartDate <= DateTime.Now && (icd10.EndDate == null || icd10.EndDate > DateTime.Now))
                return true;

            return false;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window opened with ShowDialog and makes that
            // call return true.
            DialogResult = true;
        }

        #region Event Handling
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers this does nothing.
        /// </summary>
        private void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion

         
         
    }
}
