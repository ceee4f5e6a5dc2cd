/*
 * A Telerik count aggregate that looks up its Count extension method in AggregateFunctions, so it
 * counts only the matching rows.
 */
using System;
using Telerik.Windows.Data;

namespace eDoctor.Common.AggregateFuncs
{
    public class NewCountFunction : CountFunction
    {
        protected override Type ExtensionMethodsType
        {
            get
            {
                return typeof(AggregateFunctions);
            }
        }
    }
}
