/*
 * The service side of a WCF channel through which the sync side pushes work items and progress
 * into this application. Incoming FilesEquivalentBean items go into
 * AppConfigManager.virtualFilesBlockCol. Other operations clear
 * AppConfigManager.syncWindowIsAlive, refresh the main window's page, or set the progress labels
 * and values held on the App object, with UI work routed through the WPF dispatcher. startService
 * opens a host for this type, with endpoints taken from configuration because none are added in
 * code, and stopService closes the host it is given.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Utilities;
using Utilities.Common.Beans;

namespace Microsoft.ServiceModel.Samples
{
    public class CrossAppDomainComService : ICrossAppDomainComService
    {
        public double AddToQueue(FilesEquivalentBean dataFromSite)
        {
            // The bean goes into the shared collection, and the caller always gets 0 back.
            AppConfigManager.virtualFilesBlockCol.Add(dataFromSite);
            return 0;
        }

        public void InformSyncWindowIsClosed()
        {
            AppConfigManager.syncWindowIsAlive = false;
        }

        public void GoToVisitsView()
        {
            // Invoke is synchronous, so the caller waits until the refresh has run. If the main
            // window's content is not a Page, nothing happens.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                System.Windows.Controls.Page parentPage = (System.Windows.Application.Current.MainWindow.Content as System.Windows.Controls.Page);
                if (parentPage != null)
                {
                    parentPage.NavigationService.Refresh();
                }
            }));
        }

        /// <summary>
        /// The visit, prescription and referral bars each get their own count and total; the
        /// master-data bar is left as it is, since no figures for it are passed.
        /// </summary>
        public void ChangeAllProgressBar(double totalVisits, double currentVisitNum, double totalPrescriptions, double currentPrescriptionNum, double totalReferrals, double currentReferralNum)
        {
            changeProgressBar("VISIT_BAR", totalVisits, currentVisitNum);
            changeProgressBar("PRESCRIPTION_BAR", totalPrescriptions, currentPrescriptionNum);
            changeProgressBar("REFERRAL_BAR", totalReferrals, currentReferralNum);
        }

        public void ChangeVisitProgressBar(double totalVisits, double currentVisitNum)
        {
            changeProgressBar("VISIT_BAR", totalVisits, currentVisitNum);
        }

        public void ChangePrescriptionProgressBar(double totalPrescriptions, double currentPrescriptionNum)
        {
            changeProgressBar("PRESCRIPTION_BAR", totalPrescriptions, currentPrescriptionNum);
        }

        public void ChangeReferralProgressBar(double totalReferrals, double currentReferralNum)
        {
            changeProgressBar("REFERRAL_BAR", totalReferrals, currentReferralNum);
        }

        public void ChangeMasterDataProgressBar(double totalMasterData, double currentMasterDataNum)
        {
            changeProgressBar("MASTERDATA_BAR", totalMasterData, currentMasterDataNum);
        }

        /// <summary>
        /// type selects which pair of App properties is set, and "ALL" sets all four pairs from the
        /// same numbers. BeginInvoke queues the update and returns at once, so the caller never
        /// waits for the UI.
        /// </summary>
        private void changeProgressBar(string type, double total, double currentNum)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // If the current application is not eDoctor.App, app is null and the first
                    // assignment throws into the catch below.
                    var app = System.Windows.Application.Current as eDoctor.App;

                    if (type == "VISIT_BAR" || type == "ALL")
                    {
                        // Example: currentNum 25 and total 200 give the label "[25/200]" and the
                        // value 12.5. A zero total gives "[0/0]" and 0 instead of a division by
                        // zero.
                        app.VisitProgressBarLabel = (total == 0) ? "[0/0]" : ("[" + (currentNum.ToString()) + "/" + (total.ToString()) + "]");
                        app.VisitProgressBarValue = (total == 0) ? 0 : ((currentNum * 100) / total);
                    }
                    if (type == "PRESCRIPTION_BAR" || type == "ALL")
                    {
                        app.PrescriptionProgressBarLabel = (total == 0) ? "[0/0]" : ("[" + (currentNum.ToString()) + "/" + (total.ToString()) + "]");
                        app.PrescriptionProgressBarValue = (total == 0) ? 0 : ((currentNum * 100) / total);
                    }
                    if (type == "REFERRAL_BAR" || type == "ALL")
                    {
                        app.ReferralProgressBarLabel = (total == 0) ? "[0/0]" : ("[" + (currentNum.ToString()) + "/" + (total.ToString()) + "]");
                        app.ReferralProgressBarValue = (total == 0) ? 0 : ((currentNum * 100) / total);
                    }
                    if (type == "MASTERDATA_BAR" || type == "ALL")
                    {
                        app.MasterDataProgressBarLabel = (total == 0) ? "[0/0]" : ("[" + (currentNum.ToString()) + "/" + (total.ToString()) + "]");
                        app.MasterDataProgressBarValue = (total == 0) ? 0 : ((currentNum * 100) / total);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are handled here on the dispatcher, because the asynchronous call
                    // has already returned to the WCF caller.
                    ExceptionPolicy.HandleException(ex, "UIPolicy");
                }
            }));
        }

        public static System.ServiceModel.ServiceHost startService()
        {
            // Open must succeed before any client call can reach this service. The returned host
            // must later be passed to stopService.
            System.ServiceModel.ServiceHost serviceHost = new System.ServiceModel.ServiceHost(typeof(CrossAppDomainComService));
            serviceHost.Open();
            Console.WriteLine("The service" + " 'CrossAppDomainComService' is ready.");
            return serviceHost;
            
        }

        public static void stopService(System.ServiceModel.ServiceHost serviceHost)
        {
            serviceHost.Close();
            Console.WriteLine("The service 'CrossAppDomainComService' is closed.");
        }
    }
}
