using System.Collections.Generic;

namespace Postman
{
    /// <summary>
    /// A command for one service operation: the operation and its arguments. "WSCaller" in data is
    /// the screen that receives the result; it is never sent.
    /// </summary>
    public class AlvarelWS_CMD_Generic
    {
        public AlvarelWS_OPERATION wsOperation;
        public Dictionary<string, object> data = new Dictionary<string, object>();
    }

    /// <summary>
    /// A command to the e-prescription service, sent with the doctor's credentials.
    /// </summary>
    public class AlvarelWS_CMD : AlvarelWS_CMD_Generic
    {
        public string ws_docUsername;
        public string ws_docPassword;
    }

    /// <summary>
    /// A command to the tax authority's invoice service (myDATA), sent with the user id and the
    /// subscription key.
    /// </summary>
    public class AlvarelWS_CMD_MyDATA : AlvarelWS_CMD_Generic
    {
        public string ws_docAadeUserID;
        public string ws_docSubscriptionKey;
    }

    /// <summary>
    /// Progress of a long synchronisation: current and total visits, prescriptions, referrals and
    /// master-data lists.
    /// </summary>
    public delegate void SyncProgress(int currentVisitNum, int totalVisits, int currentPrescriptionNum, int totalPrescriptions,
        int currentReferralNum, int totalReferrals, int currentMasterDato, int totalMasterData);
}
