using Utilities.Common.Beans;

namespace Microsoft.ServiceModel.Samples
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://Microsoft.ServiceModel.Samples", ConfigurationName = "Microsoft.ServiceModel.Samples.ICrossAppDomainComService")]
    public interface ICrossAppDomainComService
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/AddToQueue", ReplyAction = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/AddToQueueResponse")]
        double AddToQueue(FilesEquivalentBean dataFromSite);

        [System.ServiceModel.OperationContractAttribute(Action = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/InformSyncWindowIsClosed", ReplyAction = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/InformSyncWindowIsClosedResponse")]
        void InformSyncWindowIsClosed();

        [System.ServiceModel.OperationContractAttribute(Action = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/GoToVisitsView", ReplyAction = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/GoToVisitsViewResponse")]
        void GoToVisitsView();

        [System.ServiceModel.OperationContractAttribute(Action = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangeVisitProgressBar", ReplyAction = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangeVisitProgressBarResponse")]
        void ChangeVisitProgressBar(double totalVisits, double currentVisitNum);

        [System.ServiceModel.OperationContractAttribute(Action = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangePrescriptionProgressBar", ReplyAction = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangePrescriptionProgressBarResponse")]
        void ChangePrescriptionProgressBar(double totalPrescriptions, double currentPrescriptionNum);

        [System.ServiceModel.OperationContractAttribute(Action = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangeReferralProgressBar", ReplyAction = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangeReferralProgressBarResponse")]
        void ChangeReferralProgressBar(double totalReferrals, double currentReferralNum);

        [System.ServiceModel.OperationContractAttribute(Action = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangeAllProgressBar", ReplyAction = "http://Microsoft.ServiceModel.Samples/ICrossAppDomainComService/ChangeAllProgressBarResponse")]
        void ChangeAllProgressBar(double totalVisits, double currentVisitNum, double totalPrescriptions, double currentPrescriptionNum, double totalReferrals, double currentReferralNum);
    }
}
