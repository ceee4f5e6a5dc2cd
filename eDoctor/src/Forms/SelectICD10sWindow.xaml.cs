using eDoctor.Entities;
using eDoctor.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Forms
{
    /// <summary>
    /// A row of a selection list: the item and whether it is chosen.
    /// </summary>
    public class SelectableItem<T>
    {
        public T Item { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// The rows shown for the filter text: all when it is empty, else the checked ones and those
        /// whose code starts with it or whose title holds it (accents and case aside).
        /// </summary>
        public static List<SelectableItem<T>> Filter(List<SelectableItem<T>> items, string text, Func<T, string> code, Func<T, string> title)
        {
            string filter = eDoctor.Common.Utils.getAccentInsensitive(text.Trim()).ToUpperInvariant();
            return filter == "" ? items : items.Where(row => row.IsSelected
                || code(row.Item).StartsWith(filter, StringComparison.OrdinalIgnoreCase)
                || eDoctor.Common.Utils.getAccentInsensitive(title(row.Item) ?? "").ToUpperInvariant().Contains(filter)).ToList();
        }
    }

    /// <summary>
    /// Picks diagnoses from the ICD10 master data: those already chosen come checked, the list is
    /// filtered by code or title, and SelectedICD10s holds the checked ones when the window closes
    /// with true. ICD10s that are no longer in force are listed only when asked for.
    /// </summary>
    public partial class SelectICD10sWindow : Window
    {
        private readonly List<SelectableItem<MDICD10>> _items;

        public List<MDICD10> SelectedICD10s = new List<MDICD10>();

        public SelectICD10sWindow(IList<MDICD10> MDICD10s, bool bShowInactive, PatientInfo patientInfo, ObservableCollection<MyICD10> currentICD10s, Window owner)
        {
            InitializeComponent();
            Owner = owner;
            if (patientInfo != null)
                Title += " - " + patientInfo.LastName + " " + patientInfo.FirstName;
            _items = MDICD10s.Where(icd10 => bShowInactive || new MyICD10 { ModelICD10 = icd10 }.isActive())
                .OrderBy(icd10 => icd10.Code)
                .Select(icd10 => new SelectableItem<MDICD10> { Item = icd10, IsSelected = currentICD10s != null && currentICD10s.Any(current => current.ModelICD10.ID == icd10.ID) })
                .ToList();
            gridICD10s.ItemsSource = _items;
        }

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            gridICD10s.ItemsSource = SelectableItem<MDICD10>.Filter(_items, txtFilter.Text, icd10 => icd10.Code, icd10 => icd10.Title);
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            gridICD10s.CommitEdit(DataGridEditingUnit.Row, true);
            SelectedICD10s = _items.Where(row => row.IsSelected).Select(row => row.Item).ToList();
            DialogResult = true;
        }
    }
}
