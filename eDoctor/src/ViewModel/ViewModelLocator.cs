/*
 * Builds a Unity container from configuration and makes it the process-wide service locator, then
 * exposes each view model as a property that resolves through that locator. The constructor must
 * run before any property is read, because the getters go through ServiceLocator.Current rather
 * than the private container.
 */
using System.Windows;

using Unity;
using Unity.Configuration;
using Unity.ServiceLocation;
using CommonServiceLocator;


namespace eDoctor.ViewModel
{
    public  class ViewModelLocator
    {
        /// <summary>
        /// Captured by the provider lambda, so the global locator keeps resolving from this
        /// container.
        /// </summary>
        private readonly UnityContainer _container;

        public ViewModelLocator()
        {
            _container = new UnityContainer();
            // Registrations are read from the application's configuration file, not from code.
            _container.LoadConfiguration();

            // Each ServiceLocator.Current read calls this lambda, wrapping the same container
            // anew; constructing a second locator replaces the provider globally.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(_container));
        }

        public MainViewModel Main
        {
            get
            {
                // Resolved on every read; whether the same instance comes back depends on the
                // lifetime registered in configuration.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public PatientsViewModel PatientsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PatientsViewModel>();
            }
        }

        public SettingsViewModel SettingsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsViewModel>();
            }
        }

        public PatientRecordViewModel PatientRecordViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PatientRecordViewModel>();
            }
        }

        public SearchExaminationViewModel SearchExaminationViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SearchExaminationViewModel>();
            }
        }

        public VisitsViewModel VisitsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<VisitsViewModel>();
            }
        }

        public MedicinesStatisticsViewModel MedicinesStatisticsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MedicinesStatisticsViewModel>();
            }
        }

        public SearchesViewModel SearchesViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SearchesViewModel>();
            }
        }

        public WorkingAreaViewModel WorkingAreaViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<WorkingAreaViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
