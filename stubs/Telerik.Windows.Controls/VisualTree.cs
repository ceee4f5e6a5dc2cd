// Stand-in for Telerik UI for WPF (not served by any registry): the visual-tree helpers.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every visual descendant of the element that is a T, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (!(element is Visual) && !(element is System.Windows.Media.Media3D.Visual3D))
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T found)
                    yield return found;
                foreach (var below in child.ChildrenOfType<T>())
                    yield return below;
            }
        }

        /// <summary>The first visual descendant of the element that is a T, or null.</summary>
        public static T FindChildByType<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.ChildrenOfType<T>().FirstOrDefault();
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of the element that is a T, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var p = Parent(element); p != null; p = Parent(p))
            {
                if (p is T found)
                    return found;
            }
            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
