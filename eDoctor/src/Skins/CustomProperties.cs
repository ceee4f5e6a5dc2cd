/*
 * Registers attached properties that any UI element can carry in XAML: three sizes and a hover
 * brush for styles and templates to read. Width, Height and CustomPathSize each default to 12.0
 * when unset. CustomHoverColor has no default, so its getter returns null until a brush is set.
 * Each property has the static Set and Get pair that WPF uses to resolve attached syntax in XAML.
 */
using System.Windows;
using System.Windows.Media;

namespace eDoctor.Skins
{
    internal class CustomProperties
    {
        /// <summary>
        /// The owner type is CustomProperties, so XAML writes it as CustomProperties.Width,
        /// separate from the element's own Width.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
         DependencyProperty.RegisterAttached("Width", typeof (double), typeof (CustomProperties), new
          FrameworkPropertyMetadata(12.0));

        public static void SetWidth(UIElement element, double value)
        {
            element.SetValue(WidthProperty, value);
        }

        public static double GetWidth(UIElement element)
        {
            // The property is registered as double, so the unboxing cast holds for any value
            // stored through it.
            return (double) element.GetValue(WidthProperty);
        }

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.RegisterAttached("Height", typeof(double), typeof(CustomProperties), new
                FrameworkPropertyMetadata(12.0));

        public static void SetHeight(UIElement element, double value)
        {
            element.SetValue(HeightProperty, value);
        }

        public static double GetHeight(UIElement element)
        {
            return (double)element.GetValue(HeightProperty);
        }

        public static readonly DependencyProperty CustomPathSizeProperty =
        DependencyProperty.RegisterAttached("CustomPathSize", typeof(double), typeof(CustomProperties), new
          FrameworkPropertyMetadata(12.0));

        public static void SetCustomPathSize(UIElement element, double value)
        {
            element.SetValue(CustomPathSizeProperty, value);
        }

        public static double GetCustomPathSize(UIElement element)
        {
            return (double)element.GetValue(CustomPathSizeProperty);
        }
        public static readonly DependencyProperty CustomHoverColorProperty =
        DependencyProperty.RegisterAttached("CustomHoverColor", typeof(Brush), typeof(CustomProperties), new
          FrameworkPropertyMetadata());

        public static void SetCustomHoverColor(UIElement element, Brush value)
        {
            element.SetValue(CustomHoverColorProperty, value);
        }

        public static Brush GetCustomHoverColor(UIElement element)
        {
            // Returns null when no brush has been set, since the metadata supplies no default.
            return (Brush)element.GetValue(CustomHoverColorProperty);
        }

    }
}
