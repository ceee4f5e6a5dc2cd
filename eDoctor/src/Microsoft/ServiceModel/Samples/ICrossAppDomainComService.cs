/*
 * WCF service contract for queueing a FilesEquivalentBean, signalling that the sync window closed,
 * requesting the visits view and pushing progress counts.
 */
using System.ServiceModel;
using Utilities.Common.Beans;

namespace Microsoft.ServiceModel.Samples
{
    [ServiceContract(Namespace = "http://Microsoft.ServiceModel.Samples")]
    public interface ICrossAppDomainComService
    {
        [OperationContract]
        double AddToQueue(FilesEquivalentBean dataFromSite);

        [OperationContract]
        void InformSyncWindowIsClosed();

        [OperationContract]
        void GoToVisitsView();

        /// <summary>
        /// Each progress call passes a total and the current item number, for example 40 total and
        /// 10 current.
        /// </summary>
        [OperationContract]
        void ChangeVisitProgressBar(double totalVisits, double currentVisitNum);

        [OperationContract]
        void ChangePrescriptionProgressBar(double totalPrescriptions, double currentPrescriptionNum);

        [OperationContract]
        void ChangeReferralProgressBar(double totalReferrals, double currentReferralNum);

        [OperationContract]
        void ChangeMasterDataProgressBar(double totalMasterData, double currentMasterDataNum);

        /// <summary>
        /// Updates visits, prescriptions and referrals in one call, using three total/current
        /// pairs.
        /// </summary>
        [OperationContract]
        void ChangeAllProgressBar(double totalVisits, double currentVisitNum, double totalPrescriptions, double currentPrescriptionNum, double totalReferrals, double currentReferralNum);
    }
}
