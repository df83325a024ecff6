// Stand-in for Xceed.Wpf.Toolkit, the Extended WPF Toolkit (not served here): only the members the
// client's XAML and code use. DateTimePicker is a WPF DatePicker over the Value of UpDownBase<DateTime?>;
// CheckComboBox is a drop-down list of check boxes that keeps the ticked items in SelectedItems.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A control holding a Value of T; ValueChanged is raised on every change.</summary>
    public class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UpDownBase<T>)d).RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    using Xceed.Wpf.Toolkit.Primitives;

    /// <summary>
    /// Only two formats exist here, so XAML naming another, such as LongDate, fails to load; the
    /// Extended WPF Toolkit defines more.
    /// </summary>
    public enum DateTimeFormat { FullDateTime, ShortDate }

    /// <summary>Picks a date into Value; the time of day is not edited here.</summary>
    public class DateTimePicker : UpDownBase<DateTime?>
    {
        /// <summary>
        /// Format is stored and ignored here, and the DatePicker shows dates only; in the Extended
        /// WPF Toolkit, Format chooses how Value is shown.
        /// </summary>
        public DateTimeFormat Format { get; set; }

        public DateTimePicker()
        {
            FrameworkElementFactory picker = new FrameworkElementFactory(typeof(DatePicker));
            picker.SetBinding(DatePicker.SelectedDateProperty, new Binding("Value") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            Template = new ControlTemplate(typeof(DateTimePicker)) { VisualTree = picker };
        }
    }

    /// <summary>A drop-down of check boxes, one for each item; the ticked items are SelectedItems.</summary>
    public class CheckComboBox : ItemsControl
    {
        /// <summary>
        /// Private here, so only the template uses it; in the Extended WPF Toolkit IsDropDownOpen
        /// is a public dependency property that XAML can bind.
        /// </summary>
        private static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(CheckComboBox));
        private static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CheckComboBox));
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        public IList SelectedItems { get { return selectedItems; } }

        public CheckComboBox()
        {
            FrameworkElementFactory toggle = new FrameworkElementFactory(typeof(ToggleButton));
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath(IsDropDownOpenProperty), RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            toggle.SetBinding(ContentControl.ContentProperty, new Binding { Path = new PropertyPath(TextProperty), RelativeSource = RelativeSource.TemplatedParent });
            FrameworkElementFactory list = new FrameworkElementFactory(typeof(Border));
            list.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            list.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            list.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            list.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetBinding(Popup.IsOpenProperty, new Binding { Path = new PropertyPath(IsDropDownOpenProperty), RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            popup.AppendChild(list);
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(Grid));
            panel.AppendChild(toggle);
            panel.AppendChild(popup);
            Template = new ControlTemplate(typeof(CheckComboBox)) { VisualTree = panel };
            selectedItems.CollectionChanged += SelectedItems_CollectionChanged;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CheckBox();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CheckBox;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            CheckBox box = (CheckBox)element;
            box.IsChecked = selectedItems.Contains(item);
            box.Checked += (s, e) => { if (!selectedItems.Contains(item)) selectedItems.Add(item); };
            box.Unchecked += (s, e) => selectedItems.Remove(item);
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (object item in Items)
            {
                CheckBox box = ItemContainerGenerator.ContainerFromItem(item) as CheckBox;
                if (box != null) box.IsChecked = selectedItems.Contains(item);
            }
            SetValue(TextProperty, string.Join(", ", selectedItems.Select(DisplayText)));
        }

        private string DisplayText(object item)
        {
            if (string.IsNullOrEmpty(DisplayMemberPath) || item == null) return Convert.ToString(item);
            return Convert.ToString(item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item));
        }
    }
}
