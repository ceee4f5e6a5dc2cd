using eDoctor.Entities;
using eDoctor.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// What closing a tab means for the work in it: nothing to lose, the doctor agreed to drop the
    /// unsaved document, or the doctor chose to keep it (the tab stays).
    /// </summary>
    public enum ConfirmationForCloseResult
    {
        NoConfirmationNeeded,
        DiscardChanges,
        KeepChanges
    }

    /// <summary>
    /// A tab of the working area. Its header shows the title and, unless the tab is locked (the
    /// active visit, the searches), a close button that raises TabClosed. A pending tab holds a
    /// document being written (a prescription or referral editor): it is not issued yet, so
    /// closing it loses the work, and it follows the doctor's prescribing unit.
    /// </summary>
    public class MyRadTabItem : RadTabItem
    {
        public event EventHandler TabClosed;

        public bool IsLockedTabItem { get; private set; }

        public bool IsPending { get; private set; }

        /// <summary>
        /// The operation the tab was opened for (USE_REFERRAL_PACK for a referral of a pack).
        /// </summary>
        public PatientOperation PatientOperation { get; private set; }

        public MyRadTabItem(object content, bool isLocked)
            : this(content, DefaultTitle(content, isLocked), isLocked, false, PatientOperation.NONE)
        {
        }

        public MyRadTabItem(object content, string title)
            : this(content, title, false, false, PatientOperation.NONE)
        {
        }

        public MyRadTabItem(object content, string title, bool isPending)
            : this(content, title, false, isPending, PatientOperation.NONE)
        {
        }

        /// <summary>
        /// A tab of the embedded browser; type is 1 for a PDF and 2 for a page.
        /// </summary>
        public MyRadTabItem(object content, string title, int type)
            : this(content, title, false, false, PatientOperation.NONE)
        {
        }

        public MyRadTabItem(object content, string title, bool isPending, PatientOperation patientOperation)
            : this(content, title, false, isPending, patientOperation)
        {
        }

        private MyRadTabItem(object content, string title, bool isLocked, bool isPending, PatientOperation patientOperation)
        {
            Content = content;
            IsLockedTabItem = isLocked;
            IsPending = isPending;
            PatientOperation = patientOperation;
            SetHeader(title);
        }

        private void SetHeader(string title)
        {
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = PatientOperation == PatientOperation.USE_REFERRAL_PACK ? title + " (πακέτο)" : title, VerticalAlignment = VerticalAlignment.Center });
            if (!IsLockedTabItem)
            {
                Button close = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), Background = Brushes.Transparent, BorderThickness = new Thickness(0), ToolTip = "Κλείσιμο" };
                close.Click += (s, e) => Close();
                header.Children.Add(close);
            }
            Header = header;
        }

        private static string DefaultTitle(object content, bool isLocked)
        {
            if (content is VisitControl)
            {
                VisitControl visit = (VisitControl)content;
                return isLocked || visit.Visit == null ? "Επίσκεψη" : "Επίσκεψη " + visit.Visit.visitBarcode.value;
            }
            if (content is SearchesControl)
                return "Αναζητήσεις";
            if (content is ePrescriptionRedirections)
                return "Συνδέσεις";
            if (content is DispenseReferralControl)
                return "Εκτέλεση παραπεμπτικού";
            if (content is UpdateExamResultsControl)
                return "Αποτελέσματα εξετάσεων";
            return "";
        }

        /// <summary>
        /// Closes the tab unless it holds a document the doctor chooses to keep.
        /// </summary>
        public void Close()
        {
            if (NeedConfirmationForClose() == ConfirmationForCloseResult.KeepChanges)
                return;
            if (TabClosed != null)
                TabClosed(this, EventArgs.Empty);
        }

        /// <summary>
        /// The control the tab shows, also when it is wrapped in a ScrollViewer.
        /// </summary>
        public object GetRealContentItem()
        {
            if (Content is ScrollViewer)
                return ((ScrollViewer)Content).Content;
            return Content;
        }

        /// <summary>
        /// What the tab is about: the barcode of the visit, prescription or referral it shows or
        /// edits, the AMKA of a patient record; "" for the other tabs.
        /// </summary>
        public string GetRelatedIdentifier()
        {
            object content = GetRealContentItem();
            if (content is VisitControl)
                return Value(((VisitControl)content).Visit == null ? null : ((VisitControl)content).Visit.visitBarcode);
            if (content is UCPrescriptionHL7)
                return Value(((UCPrescriptionHL7)content).getJSPrescription() == null ? null : ((UCPrescriptionHL7)content).getJSPrescription().preBarcode);
            if (content is UCReferralHL7)
                return Value(((UCReferralHL7)content).GetJSReferral() == null ? null : ((UCReferralHL7)content).GetJSReferral().referralBarcode);
            if (content is PrescriptionControl)
                return ((PrescriptionControl)content).GetRelatedIdentifier();
            if (content is ReferralControl)
                return ((ReferralControl)content).GetRelatedIdentifier();
            if (content is PatientControl)
                return ((PatientControl)content).Patient.PersonalDetail.AMKA;
            return "";
        }

        /// <summary>
        /// The AMKA of the patient the tab is about; "" for tabs about no patient.
        /// </summary>
        public string GetRelatedPatientAMKA()
        {
            object content = GetRealContentItem();
            if (content is VisitControl)
                return Value(((VisitControl)content).Visit == null ? null : ((VisitControl)content).Visit.patientAMKA);
            if (content is UCPrescriptionHL7)
                return Value(((UCPrescriptionHL7)content).getJSPrescription() == null ? null : ((UCPrescriptionHL7)content).getJSPrescription().patientAMKA);
            if (content is UCReferralHL7)
                return Value(((UCReferralHL7)content).GetJSReferral() == null ? null : ((UCReferralHL7)content).GetJSReferral().patientAMKA);
            if (content is PrescriptionControl)
                return PatientAMKA(((PrescriptionControl)content).PatientInfo);
            if (content is PrescriptionConsumableControl)
                return PatientAMKA(((PrescriptionConsumableControl)content).PatientInfo);
            if (content is ReferralControl)
                return PatientAMKA(((ReferralControl)content).PatientInfo);
            if (content is PatientControl)
                return ((PatientControl)content).Patient.PersonalDetail.AMKA;
            return "";
        }

        private static string Value(Postman.JsonGeneratedClasses.JSField field)
        {
            return field == null || field.value == null ? "" : field.value;
        }

        private static string PatientAMKA(PatientInfo patientInfo)
        {
            return patientInfo == null ? "" : patientInfo.AMKA;
        }

        /// <summary>
        /// A pending tab holds a document that is lost when the tab closes: the doctor is asked
        /// whether to drop it. Other tabs close without asking.
        /// </summary>
        public ConfirmationForCloseResult NeedConfirmationForClose()
        {
            if (!IsPending)
                return ConfirmationForCloseResult.NoConfirmationNeeded;
            if (IsSelected == false)
                IsSelected = true;
            ConfirmWindow confirm = new ConfirmWindow("Η καρτέλα \"" + HeaderTitle() + "\" έχει στοιχεία που δεν έχουν καταχωρηθεί. Να χαθούν;", "Επιβεβαίωση", "Όχι", "Ναι");
            return confirm.ShowDialog() == true ? ConfirmationForCloseResult.DiscardChanges : ConfirmationForCloseResult.KeepChanges;
        }

        private string HeaderTitle()
        {
            StackPanel header = Header as StackPanel;
            return header == null ? "" : ((TextBlock)header.Children[0]).Text;
        }

        /// <summary>
        /// The doctor's prescribing unit changed: the doctor panels of the document show it.
        /// </summary>
        public void UpdatePrescribingUnitInfo()
        {
            foreach (DoctorData doctorData in Descendants<DoctorData>(GetRealContentItem() as DependencyObject))
                doctorData.UpdateDoctor();
        }

        /// <summary>
        /// The patient's allergies changed: a prescription of that patient checks its medicines
        /// against the new list.
        /// </summary>
        public void UpdatePatientAllergies(List<AllergyIntoleranceItem> patientAllergies)
        {
            if (GetRealContentItem() is PrescriptionControl)
                ((PrescriptionControl)GetRealContentItem()).UpdatePatientAllergies(patientAllergies);
        }

        private static IEnumerable<T> Descendants<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            if (parent is T)
                yield return (T)parent;
            if (!(parent is Visual))
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                foreach (T child in Descendants<T>(VisualTreeHelper.GetChild(parent, i)))
                    yield return child;
            }
        }
    }
}
