/*
 * Backs the examination search page, which lists referrals with their examinations and searches
 * examinations by the text sent from a key-down command. Both collections are created once in the
 * constructor and then cleared and refilled in place, so bindings keep the same objects. The
 * context comes from the service locator at page load and is disposed at unload.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using eDoctor.Model;
using eDoctor.Repositories;
using CommonServiceLocator;

using Utilities;

namespace eDoctor.ViewModel
{
    public class SearchExaminationViewModel:NavigationViewModel
    {
        private IDataContext _context;
        private ObservableCollection<ReferralExamination> _referralExaminations;
        private ObservableCollection<Referral> _referrals;

        public ObservableCollection<ReferralExamination> ReferralExaminations
        {
            get { return _referralExaminations; }
            set { _referralExaminations = value; RaisePropertyChanged("ReferralExaminations"); }
        }
        
        public ObservableCollection<Referral> Referrals
        {
            get { return _referrals; }
            set { _referrals = value; RaisePropertyChanged("Referrals"); }
        }

        #region Commands

        RelayCommand<string> _KeyDownCommand;
        public RelayCommand<string> KeyDownCommand
        {
            get
            {
                _KeyDownCommand = _KeyDownCommand ?? new RelayCommand<string>(
                    s =>
                    {
                        // The search runs on the calling thread; the results replace the list's
                        // contents in place.
                        ReferralExaminationRepository referralExaminationRepository = new ReferralExaminationRepository(_context);
                        ReferralExaminations.Clear();
                        ReferralExaminations.AddRange(referralExaminationRepository.SearchExaminations(s));
                    }
                );
                return _KeyDownCommand;
            }
        }
        #endregion

        public SearchExaminationViewModel()
        {
            _referralExaminations = new ObservableCollection<ReferralExamination>();
            _referrals = new ObservableCollection<Referral>();
        }

        public override void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // The context is resolved again on every load, since unload disposes and nulls the
            // previous one.
            _context = ServiceLocator.Current.GetInstance<IDataContext>();
            LoadData();
        }

        public override void OnPageUnLoaded(object sender, RoutedEventArgs e)
        {
            _context.Dispose();
            _context = null;
        }

        void LoadData()
        {
            ReferralRepository referralRepository = new ReferralRepository(_context);
            // Clears and refills in place, so every page load shows the referrals once.
            Referrals.Clear();
            Referrals.AddRange(referralRepository.FetchAllRefWithExams());
        }
    }
}
