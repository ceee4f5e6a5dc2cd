/*
 * Callback contract delivering consumable data in two separate lists, participation percentages
 * and maximum quantities, each through its own method.
 */
using Model.DoctorApi.GeneratedClassFromXSD.SearchConsumablesMaxQuantity;
using Model.DoctorApi.GeneratedClassFromXSD.SearchConsumablesParticipationPercent;
using System.Collections.Generic;

namespace eDoctor.Common
{
    public interface IManageConsumables
    {
        void SetParticipationPercentsOfConsumables(List<SearchConsumablesParticipationPercent> participationPercents);
        void SetMaxQuantitiesOfConsumables(List<SearchConsumablesMaxQuantity> maxQuantities);
    }
}
