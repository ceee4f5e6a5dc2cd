/*
 * Counts only the rows whose MedChangedByPharmacist equals "ΟΧΙ", for use as a grid count
 * aggregate.
 */
using eDoctor.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;


namespace eDoctor.Common.AggregateFuncs
{
    public static class AggregateFunctions
    {
        public static int Count<T>(this IEnumerable<T> source)
        {
            // Cast throws unless every item is a PrescribedMedicinesExt.
            return source.Cast<MedicinesStatisticsViewModel.PrescribedMedicinesExt>()
                .Count(p => p.MedChangedByPharmacist == "ΟΧΙ");
        }    
    }
}
