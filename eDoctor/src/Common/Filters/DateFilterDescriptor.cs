/*
 * Filters a date member by its Date part only, so the time of day plays no part when the Telerik
 * filter compares values.
 */
using System.Linq.Expressions;
using Telerik.Windows.Data;

namespace eDoctor.Common.Filters
{
    public class DateFilterDescriptor : FilterDescriptor
    {
        public DateFilterDescriptor(string member, FilterOperator oper, object filterValue) 
            : base(member, oper, filterValue)
        {
        }

        protected override Expression CreateFilterExpression(ParameterExpression parameterExpression)
        {
            // For example, member "Visit" becomes "Visit.Date" before the base class builds the
            // comparison.
            this.Member += ".Date";
            Expression expression = base.CreateFilterExpression(parameterExpression);
            return expression;
        }
    }
}
