// Stand-in for Telerik UI for WPF (not served by any registry): the simple controls that the
// program names, each on the WPF control that does the same work.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Data")]

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadRadioButton : RadioButton
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadSlider : Slider
    {
    }

    /// <summary>A text box that shows WatermarkContent while it is empty.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register("WatermarkContent", typeof(object), typeof(RadWatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((RadWatermarkTextBox)d).ShowWatermark()));

        public object WatermarkContent
        {
            get { return GetValue(WatermarkContentProperty); }
            set { SetValue(WatermarkContentProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowWatermark();
        }

        private void ShowWatermark()
        {
            if (string.IsNullOrEmpty(Text) && WatermarkContent != null)
                Background = new VisualBrush(new TextBlock { Text = WatermarkContent.ToString(), Opacity = 0.5, Margin = new Thickness(2, 0, 0, 0) })
                { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
            else
                ClearValue(BackgroundProperty);
        }
    }

    /// <summary>A combo box to type in: typing selects the first item whose text starts with what was typed.</summary>
    public class RadAutoCompleteBox : ComboBox
    {
        public RadAutoCompleteBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
        }

        public AutoCompleteSelectionMode SelectionMode { get; set; }

        /// <summary>The text typed in the box.</summary>
        public string SearchText
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    public enum AutoCompleteSelectionMode
    {
        Single
    }

    public class RadDatePicker : DatePicker
    {
        private CultureInfo _culture;

        /// <summary>The culture whose short date pattern the picker shows its date in.</summary>
        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                _culture = value;
                if (value != null)
                    Language = XmlLanguage.GetLanguage(value.IetfLanguageTag);
                ShowDate();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowDate();
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            ShowDate();
        }

        private void ShowDate()
        {
            if (_culture != null && SelectedDate.HasValue && GetTemplateChild("PART_TextBox") is TextBox box)
                Dispatcher.BeginInvoke(new Action(() => box.Text = SelectedDate?.ToString(_culture.DateTimeFormat.ShortDatePattern, _culture)));
        }
    }

    public class RadDateTimePicker : RadDatePicker
    {
        public InputMode InputMode { get; set; }
    }

    public enum InputMode
    {
        DatePicker
    }

    public class RadTabItem : TabItem
    {
    }

    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent routedEvent, System.Collections.IList removedItems, System.Collections.IList addedItems)
            : base(routedEvent, removedItems, addedItems)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((RadSelectionChangedEventHandler)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// A tab control whose PreviewSelectionChanged runs before a switch: a handler that sets
    /// e.Handled keeps the tab that was selected.
    /// </summary>
    public class RadTabControl : TabControl
    {
        public static readonly RoutedEvent PreviewSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "PreviewSelectionChanged", RoutingStrategy.Bubble, typeof(RadSelectionChangedEventHandler), typeof(RadTabControl));

        public static new readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RadSelectionChangedEventHandler), typeof(RadTabControl));

        private bool _reverting;

        public event RadSelectionChangedEventHandler PreviewSelectionChanged
        {
            add { AddHandler(PreviewSelectionChangedEvent, value); }
            remove { RemoveHandler(PreviewSelectionChangedEvent, value); }
        }

        public new event RadSelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (_reverting)
            {
                base.OnSelectionChanged(e);
                return;
            }
            var preview = new RadSelectionChangedEventArgs(PreviewSelectionChangedEvent, e.RemovedItems, e.AddedItems);
            RaiseEvent(preview);
            if (preview.Handled && e.RemovedItems.Count > 0)
            {
                _reverting = true;
                try { SelectedItem = e.RemovedItems[0]; }
                finally { _reverting = false; }
                return;
            }
            base.OnSelectionChanged(e);
            RaiseEvent(new RadSelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }
    }

    /// <summary>
    /// The strings of the controls: Manager, when set, is asked first for each key. The stand-in
    /// controls hold no text of their own to look up, so the base answers null.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Manager { get; set; }

        public virtual string GetStringOverride(string key)
        {
            return null;
        }
    }

    /// <summary>A context menu that knows the element it was opened on.</summary>
    public class RadContextMenu : ContextMenu
    {
        protected override void OnOpened(RoutedEventArgs e)
        {
            OnOpened(new RadRoutedEventArgs(e.RoutedEvent, e.Source));
        }

        protected virtual void OnOpened(RadRoutedEventArgs e)
        {
            base.OnOpened(e);
        }

        /// <summary>The nearest T at or above the element under the mouse when the menu opened.</summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            var element = PlacementTarget is UIElement target
                ? target.InputHitTest(System.Windows.Input.Mouse.GetPosition(target)) as DependencyObject
                : null;
            return element == null ? null : element as T ?? element.ParentOfType<T>();
        }
    }
}

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
