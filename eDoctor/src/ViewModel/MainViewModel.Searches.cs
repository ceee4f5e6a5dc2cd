using System;
using System.Windows;
using System.Windows.Controls;
using eDoctor.Common;
using GalaSoft.MvvmLight.Command;

namespace eDoctor.ViewModel
{
    public partial class MainViewModel
    {
        private RelayCommand _searchesCommand;
        /// <summary>
        /// Opens the searches page (patients, visits, prescriptions, referrals, history, receipts,
        /// questionnaires).
        /// </summary>
        public RelayCommand SearchesCommand
        {
            get
            {
                return _searchesCommand
                    ?? (_searchesCommand = new RelayCommand(
                    delegate
                    {
                        Page vContent = Application.Current.MainWindow.Content as Page;
                        vContent.NavigationService.Navigate(new Uri(Pages.SEARCHES, UriKind.Relative));
                    }));
            }
        }
    }
}
