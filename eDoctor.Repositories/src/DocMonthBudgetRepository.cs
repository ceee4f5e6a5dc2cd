/*
 * Repository for DocMonthBudget rows that adds an inclusive date-range query over the context's
 * DocMonthBudgets set to the generic base operations.
 */
using System;
using System.Collections.Generic;
using eDoctor.Model;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace eDoctor.Repositories
{
    public class DocMonthBudgetRepository : BaseRepository<DocMonthBudget>
    {
        private IDataContext _context;

        public DocMonthBudgetRepository(IDataContext context)
            : base(context.DocMonthBudgets)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            _context = context;
        }


        /// <summary>
        /// Returns budgets whose MonthBudgetDate lies between both bounds inclusive; a null bound
        /// makes its comparison false, so no row matches.
        /// </summary>
        public IList<DocMonthBudget> fetchDocBudgetByDateRange(DateTime? fromDate, DateTime? toDate)
        {
            return _context.DocMonthBudgets.Where(dmb => dmb.MonthBudgetDate >= fromDate && dmb.MonthBudgetDate <= toDate).ToList();
        }

    }
}
