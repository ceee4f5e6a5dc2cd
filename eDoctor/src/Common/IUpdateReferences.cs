/*
 * Callback that receives refreshed references split into two lists: those of another doctor and
 * those of the same doctor.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfAnotherDoctor;
using Model.DoctorApi.GeneratedClassFromXSD.SearchReferenceOfSameDoctor;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IUpdateReferences
    {
        void ReferencesUpdated(List<SearchReferenceOfAnotherDoctor> ReferencesOfAnotherDoctor,
                               List<SearchReferenceOfSameDoctor> ReferencesOfSameDoctor);
    }
}
