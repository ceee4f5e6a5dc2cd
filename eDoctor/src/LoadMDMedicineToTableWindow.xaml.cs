using System;
using System.Windows;
using CommonServiceLocator;
using eDoctor.Repositories;
using eDoctor.Repositories.MasterData;

namespace eDoctor
{
    /// <summary>
    /// Shows the master-data medicines (with their producer, type and prices, which the
    /// statistics read) as a table. The data context lives while the window is open.
    /// </summary>
    public partial class LoadMDMedicineToTableWindow : Window
    {
        private IDataContext _context;

        public LoadMDMedicineToTableWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
            gridMedicines.ItemsSource = new MDMedicineRepository(_context).All();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (_context != null)
                _context.Dispose();
        }
    }
}
