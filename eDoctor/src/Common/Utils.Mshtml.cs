using System.Collections.Generic;

namespace eDoctor.Common
{
    /// <summary>
    /// Helpers over the pages of the IE browser control (MSHTML). The elements are called
    /// late-bound, by member name through IDispatch, as RegisterDapy calls them.
    /// </summary>
    internal static partial class Utils
    {
        /// <summary>
        /// Selects the option whose text is optionText; nothing changes when there is none.
        /// </summary>
        public static void SelectCombo(mshtml.IHTMLSelectElement combo, string optionText)
        {
            dynamic select = combo;
            for (int i = 0; i < select.length; i++)
            {
                dynamic option = select.item(i, i);
                if (option != null && option.text == optionText)
                {
                    select.selectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// The elements of this tag whose class attribute is exactly className, in document order.
        /// </summary>
        public static IEnumerable<mshtml.IHTMLElement> FindElementsByClassName(mshtml.HTMLDocument doc, string tagName, string className)
        {
            var found = new List<mshtml.IHTMLElement>();
            foreach (dynamic element in ((dynamic)doc).getElementsByTagName(tagName))
            {
                if (element.className == className)
                    found.Add((mshtml.IHTMLElement)element);
            }
            return found;
        }
    }
}
