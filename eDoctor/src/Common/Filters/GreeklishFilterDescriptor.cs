/*
 * Builds a filter that passes both the item's property and the filter value through
 * Utils.ToGreeklish, then keeps items whose converted property contains the converted filter text.
 * The operator given to the constructor is never read, so the match is always a substring
 * Contains.
 */
using System.Linq.Expressions;
using System.Reflection;
using Telerik.Windows.Data;

namespace eDoctor.Common.Filters
{
    public class GreeklishFilterDescriptor : FilterDescriptor
    {
        public GreeklishFilterDescriptor(string member, FilterOperator oper, object filterValue) 
            : base(member, oper, filterValue)
        {
        }

        protected override Expression CreateFilterExpression(ParameterExpression parameterExpression)
        {
            var property = Expression.Property(parameterExpression, this.Member);
            // Picks the one-argument ToGreeklish overload for the tree; the filter value below
            // uses a two-argument call with null.
            var utilsMethod = typeof(Utils).GetMethod("ToGreeklish", new[] { typeof(string) });
            var containsMethod = typeof(string).GetMethod("Contains", new[] { typeof(string) });
            // The property must be a string, or Expression.Call throws when the tree is built.
            var transformExpression = Expression.Call(utilsMethod, property);
            // A null filter value becomes an empty string argument to Contains, which matches every item.
            var containsExpression = Expression.Call(transformExpression, containsMethod, Expression.Constant(this.Value != null ? Utils.ToGreeklish(this.Value.ToString(), null) : string.Empty));
            return containsExpression;
        }


    }
}
