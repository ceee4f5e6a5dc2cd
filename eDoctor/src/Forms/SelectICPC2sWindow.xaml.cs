/*
 * Loads every ICPC-2 entry from the database, sorted by code, and lists them as checkable rows
 * with the patient's current ICPC-2s already checked. The filter box swaps the grid's source for a
 * subset of the same row objects, so checks made while filtering survive. Save then collects the
 * checked rows from the full list.
 */
using CommonServiceLocator;
using eDoctor.Entities;
using eDoctor.Model;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace eDoctor.Forms
{
    /// <summary>
    /// Picks diagnoses from the ICPC-2 master data, as SelectICD10sWindow does for ICD10.
    /// </summary>
    public partial class SelectICPC2sWindow : Window
    {
        private readonly List<SelectableItem<MDICPC2>> _items;

        public List<MDICPC2> SelectedICPC2s = new List<MDICPC2>();

        public SelectICPC2sWindow(Window owner, ObservableCollection<MyICPC2> currentICPC2s)
        {
            InitializeComponent();
            Owner = owner;
            IList<MDICPC2> icpc2s;
            // The using block disposes the context; the connection is opened for the repository
            // read and disposed right after it.
            using (IDataContext context = ServiceLocator.Current.GetInstance<IDataContext>())
            {
                ((EDoctorContext)context).Connection.Open();
                icpc2s = new MDICPC2Repository(context).All();
                ((EDoctorContext)context).Connection.Dispose();
            }
            _items = icpc2s.OrderBy(icpc2 => icpc2.Code)
                .Select(icpc2 => new SelectableItem<MDICPC2> { Item = icpc2, IsSelected = currentICPC2s != null && currentICPC2s.Any(current => current.ModelICPC2.ID == icpc2.ID) })
                .ToList();
            gridICPC2s.ItemsSource = _items;
        }

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filter returns the same SelectableItem objects, so a check made in a filtered view
            // is seen in _items.
            gridICPC2s.ItemsSource = SelectableItem<MDICPC2>.Filter(_items, txtFilter.Text, icpc2 => icpc2.Code, icpc2 => icpc2.Title);
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Commits a checkbox still in edit so that its state counts.
            gridICPC2s.CommitEdit(DataGridEditingUnit.Row, true);
            SelectedICPC2s = _items.Where(row => row.IsSelected).Select(row => row.Item).ToList();
            DialogResult = true;
        }
    }
}
