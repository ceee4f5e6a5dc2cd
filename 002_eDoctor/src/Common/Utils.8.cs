using System.Collections.Generic;
using System.Linq;

namespace eDoctor.Common
{
    /// <summary>
    /// Helpers over the pages of the IE browser control (MSHTML).
    /// </summary>
    internal static partial class Utils
    {
        /// <summary>
        /// Selects the option whose text is optionText; nothing changes when there is none.
        /// </summary>
        public static void SelectCombo(mshtml.IHTMLSelectElement combo, string optionText)
        {
            for (int i = 0; i < combo.length; i++)
            {
                mshtml.IHTMLOptionElement option = combo.item(i, i) as mshtml.IHTMLOptionElement;
                if (option != null && option.text == optionText)
                {
                    combo.selectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// The elements of this tag whose class attribute is exactly className, in document order.
        /// </summary>
        public static IEnumerable<mshtml.IHTMLElement> FindElementsByClassName(mshtml.HTMLDocument doc, string tagName, string className)
        {
            return doc.getElementsByTagName(tagName).Cast<mshtml.IHTMLElement>().Where(e => e.className == className).ToList();
        }
    }
}
