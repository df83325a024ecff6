// Stand-in for AutoCompleteBox of the WPF Toolkit (System.Windows.Controls.Input.Toolkit; not served
// here): only the members the client's XAML and code use. A text box whose typing raises Populating; the
// handler fills ItemsSource and calls PopulateComplete, which shows ItemsSource in a drop-down list.
// Picking an item sets SelectedItem and the text (ValueMemberPath of the item, or the item itself).
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        public string Parameter { get; private set; }

        public bool Cancel { get; set; }
    }

    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangingEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public class AutoCompleteBox : ContentControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly TextBox textBox = new TextBox();
        private readonly ListBox listBox = new ListBox();
        private readonly Popup popup = new Popup();
        private bool settingText;

        public event EventHandler<PopulatingEventArgs> Populating;

        public event EventHandler<RoutedPropertyChangingEventArgs<bool>> DropDownClosing;

        public event RoutedPropertyChangedEventHandler<bool> DropDownClosed;

        public AutoCompleteBox()
        {
            popup.Child = listBox;
            popup.PlacementTarget = textBox;
            popup.StaysOpen = false;
            Grid grid = new Grid();
            grid.Children.Add(textBox);
            grid.Children.Add(popup);
            Content = grid;
            textBox.TextChanged += TextBox_TextChanged;
            listBox.MouseUp += (s, e) => Pick();
            listBox.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Enter) Pick(); };
            popup.Closed += (s, e) => CloseDropDown();
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// A plain property here, so XAML cannot bind it; in the WPF Toolkit ItemsSource is a
        /// dependency property.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        public string ValueMemberPath { get; set; }

        public string Text
        {
            get { return textBox.Text; }
            set { settingText = true; textBox.Text = value; settingText = false; }
        }

        /// <summary>Shows the current ItemsSource in the drop-down.</summary>
        public void PopulateComplete()
        {
            listBox.ItemsSource = ItemsSource;
            popup.IsOpen = ItemsSource != null && ItemsSource.Cast<object>().Any();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (settingText) return;
            PopulatingEventArgs args = new PopulatingEventArgs(textBox.Text);
            if (Populating != null) Populating(this, args);
            // Every text change, even to empty text, shows ItemsSource unfiltered; the WPF Toolkit
            // waits for MinimumPrefixLength characters and filters by FilterMode.
            if (!args.Cancel) PopulateComplete();
        }

        private void Pick()
        {
            if (listBox.SelectedItem == null) return;
            SelectedItem = listBox.SelectedItem;
            object text = string.IsNullOrEmpty(ValueMemberPath) ? SelectedItem : SelectedItem.GetType().GetProperty(ValueMemberPath)?.GetValue(SelectedItem);
            Text = Convert.ToString(text);
            popup.IsOpen = false;
        }

        private void CloseDropDown()
        {
            // Raised after the popup has closed, with no Cancel, unlike the WPF Toolkit, where a
            // handler can cancel the close.
            if (DropDownClosing != null) DropDownClosing(this, new RoutedPropertyChangingEventArgs<bool>(true, false));
            if (DropDownClosed != null) DropDownClosed(this, new RoutedPropertyChangedEventArgs<bool>(true, false));
        }
    }
}
