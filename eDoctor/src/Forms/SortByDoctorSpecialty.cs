/*
 * Orders medical specialty page items alphabetically by name. Compare is implemented explicitly,
 * so it is reachable only through the IComparer<PageItem> interface, as sorting calls use it.
 */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities;
using System;
using System.Collections.Generic;

namespace eDoctor.Forms
{
    public class SortByDoctorSpecialty : IComparer<global::Model.DoctorApi.GeneratedClassFromXSD.SearchMedicalSpecialities.PageItem>
    {
        int IComparer<PageItem>.Compare(PageItem specialty1, PageItem specialty2)
        {
            try
            {
                // If either item is null the result is 1, so the first argument sorts after the
                // second.
                if (specialty1 == null || specialty2 == null)
                {
                    return 1;
                }

                //Αlphabetically
                return specialty1.name.CompareTo(specialty2.name);
            }
            catch (Exception ex)
            {
                _ = ExceptionPolicy.HandleException(ex, "UIPolicy");
                return 1;
            }

        }
    }
}
