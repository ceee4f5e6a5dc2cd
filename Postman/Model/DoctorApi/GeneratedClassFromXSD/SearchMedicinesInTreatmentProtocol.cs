namespace Model.DoctorApi.GeneratedClassFromXSD.SearchMedicinesInTreatmentProtocol
{
    /// <summary>
    /// The medicines a treatment protocol allows.
    /// </summary>
    public class SearchMedicinesInTreatmentProtocol
    {
    }
}
