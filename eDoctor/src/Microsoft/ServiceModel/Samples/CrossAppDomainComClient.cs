namespace Microsoft.ServiceModel.Samples
{
    using System.Diagnostics;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class CrossAppDomainComClient : System.ServiceModel.ClientBase<Microsoft.ServiceModel.Samples.ICrossAppDomainComService>, Microsoft.ServiceModel.Samples.ICrossAppDomainComService {
        
        public CrossAppDomainComClient() {
        }
        
        public CrossAppDomainComClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CrossAppDomainComClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CrossAppDomainComClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CrossAppDomainComClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public double AddToQueue(Utilities.Common.Beans.FilesEquivalentBean dataFromSite) {
            return base.Channel.AddToQueue(dataFromSite);
        }
        
        public void InformSyncWindowIsClosed() {
            base.Channel.InformSyncWindowIsClosed();
        }
        
        public void GoToVisitsView() {
            base.Channel.GoToVisitsView();
        }
        
        public void ChangeVisitProgressBar(double totalVisits, double currentVisitNum) {
            base.Channel.ChangeVisitProgressBar(totalVisits, currentVisitNum);
        }
        
        public void ChangePrescriptionProgressBar(double totalPrescriptions, double currentPrescriptionNum) {
            base.Channel.ChangePrescriptionProgressBar(totalPrescriptions, currentPrescriptionNum);
        }
        
        public void ChangeReferralProgressBar(double totalReferrals, double currentReferralNum) {
            base.Channel.ChangeReferralProgressBar(totalReferrals, currentReferralNum);
        }
        
        public void ChangeMasterDataProgressBar(double totalMasterData, double currentMasterDataNum) {
            base.Channel.ChangeMasterDataProgressBar(totalMasterData, currentMasterDataNum);
        }
        
        public void ChangeAllProgressBar(double totalVisits, double currentVisitNum, double totalPrescriptions, double currentPrescriptionNum, double totalReferrals, double currentReferralNum) {
            base.Channel.ChangeAllProgressBar(totalVisits, currentVisitNum, totalPrescriptions, currentPrescriptionNum, totalReferrals, currentReferralNum);
        }
    }
}
