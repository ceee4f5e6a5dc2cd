/*
 * Plain record of a monthly budget: a month date, its limit, the amount spent and an estimated
 * spend, plus a row update time. It has no logic or checks.
 */
using System;

namespace eDoctor.Model
{
    public class DocMonthBudget
    {
        public virtual long ID { get; set; }
        
        public virtual DateTime RowUpdateTime { get; set; }
        
        public virtual DateTime MonthBudgetDate { get; set; }
        
        public virtual decimal MonthBudgetLimit { get; set; }
        
        public virtual decimal MonthBudgetSpent { get; set; }
        
        public virtual decimal EstimatedMonthBudgetSpent { get; set; }
    }
}
