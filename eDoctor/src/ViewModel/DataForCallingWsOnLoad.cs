/*
 * Carries an AlvarelWS_CMD value with nullable visit and prescription IDs in three public mutable
 * fields.
 */
using eDoctor.Common;
using eDoctor.Model;
using Postman;

namespace eDoctor.ViewModel
{
    public class DataForCallingWsOnLoad
    {
        public AlvarelWS_CMD autoWsCmd;
        public long? selectedVisitID;
        public long? selectedPrescriptionID;
    }
}
