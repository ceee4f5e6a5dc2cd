/*
 * Supplies Greek texts for selected RadGridView filtering and clear-filter strings by overriding
 * LocalizationManager's key lookup. Any key without a case falls back to the base manager's text.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;


namespace eDoctor.Common
{
    public class CustomLocalizationManager : LocalizationManager
    {
        public override string GetStringOverride(string key)
        {
            // Keys are matched exactly as Telerik requests them. Only the listed filter keys are
            // replaced.
            switch (key)
            {
                // RadGridView
                case "GridViewClearFilter":
                    return "Καθαρισμός";
                case "GridViewFilterShowRowsWithValueThat":
                    return "Εμφάνιση αποτελεσμάτων που η τιμή τους:";
                case "GridViewFilterSelectAll":
                    return "Επιλογή Όλων";
                case "GridViewFilterContains":
                    return "περιέχει";
                case "GridViewFilterEndsWith":
                    return "τελειώνει σε";
                case "GridViewFilterIsEqualTo":
                    return "ισούται με";
                case "GridViewFilterStartsWith":
                    return "αρχίζει με";
                case "GridViewFilterAnd":
                    return "Και";
                case "GridViewFilterOr":
                    return "ή";
                case "GridViewFilter":
                    return "Εισαγωγή";
                default:
                    // Delegating here keeps every other Telerik string at its default
                    // localization.
                    return base.GetStringOverride(key);
            }
        }
    }
}
