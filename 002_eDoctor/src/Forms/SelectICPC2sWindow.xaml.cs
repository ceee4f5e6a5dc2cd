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

namespace eDoctor.Forms
{
    /// <summary>
    /// The choice of diagnoses in ICPC-2 coding, from the master data, searched by code or title;
    /// the ones already on the document start chosen. After ShowDialog returns true the caller
    /// reads SelectedICPC2s.
    /// </summary>
    public partial class SelectICPC2sWindow : Window
    {
        private readonly IList<MDICPC2> _MDICPC2s;

        public ObservableCollection<MDICPC2> FoundICPC2s { get; private set; }
        public ObservableCollection<MDICPC2> SelectedICPC2s { get; private set; }

        public SelectICPC2sWindow(Window owner, IEnumerable<MyICPC2> alreadySelected)
        {
            InitializeComponent();
            Owner = owner;
            _MDICPC2s = new MDICPC2Repository(ServiceLocator.Current.GetInstance<IDataContext>()).All();
            FoundICPC2s = new ObservableCollection<MDICPC2>();
            SelectedICPC2s = new ObservableCollection<MDICPC2>(alreadySelected == null ? new List<MDICPC2>() : alreadySelected.Select(i => i.ModelICPC2));
            DataContext = this;
        }

        private void txtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            FoundICPC2s.Clear();
            string text = txtSearch.Text.Trim();
            if (text.Length < 1)
                return;
            foreach (MDICPC2 icpc2 in _MDICPC2s.Where(i => (i.Code != null && i.Code.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                             || (i.Title != null && i.Title.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                     .OrderBy(i => i.Code).Take(200))
            {
                FoundICPC2s.Add(icpc2);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            MDICPC2 icpc2 = lstFound.SelectedItem as MDICPC2;
            if (icpc2 != null && !SelectedICPC2s.Any(i => i.ID == icpc2.ID))
                SelectedICPC2s.Add(icpc2);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            MDICPC2 icpc2 = lstSelected.SelectedItem as MDICPC2;
            if (icpc2 != null)
                SelectedICPC2s.Remove(icpc2);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
