// Stand-in for Xceed.Wpf.AvalonDock, a docking-window library (not served here): only the members the
// client's MainWindow uses. The layout is plain WPF: the document pane is a TabControl whose tabs are the
// LayoutDocuments; nothing docks or floats. A theme is kept as set and changes no look.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>Shows its LayoutRoot; Theme is kept as set.</summary>
    public class DockingManager : ContentControl
    {
        public LayoutRoot Layout
        {
            get { return (LayoutRoot)Content; }
            set { Content = value; }
        }

        public Theme Theme { get; set; }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutRoot : Decorator
    {
        /// <summary>Every element below this root, depth first.</summary>
        public IEnumerable<object> Descendents()
        {
            Stack<object> stack = new Stack<object>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                object item = stack.Pop();
                if (item != this) yield return item;
                if (item is DependencyObject) foreach (object child in LogicalTreeHelper.GetChildren((DependencyObject)item)) stack.Push(child);
            }
        }

        /// <summary>The document last made active; setting it selects its tab.</summary>
        public LayoutDocument ActiveContent
        {
            get { return activeContent; }
            set { activeContent = value; value.IsSelected = true; }
        }
        private LayoutDocument activeContent;
    }

    public class LayoutPanel : DockPanel
    {
    }

    public class LayoutDocumentPane : TabControl
    {
        public ObservableCollection<LayoutDocument> Children { get; private set; }

        public LayoutDocumentPane()
        {
            Children = new ObservableCollection<LayoutDocument>();
            ItemsSource = Children;
            Children.CollectionChanged += (s, e) => { if (e.NewItems != null) foreach (LayoutDocument d in e.NewItems) d.Pane = this; };
        }
    }

    /// <summary>A tab: Title is its header; Close removes it from its pane and raises Closed.</summary>
    public class LayoutDocument : TabItem
    {
        public string Title
        {
            get { return (string)Header; }
            set { Header = value; }
        }

        public string ContentId { get; set; }

        public event EventHandler Closed;

        internal LayoutDocumentPane Pane;

        public void Close()
        {
            if (Pane != null) Pane.Children.Remove(this);
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Themes
{
    public abstract class Theme
    {
    }

    public class AeroTheme : Theme { }

    public class MetroTheme : Theme { }

    public class ExpressionDarkTheme : Theme { }

    public class ExpressionLightTheme : Theme { }

    public class VS2010Theme : Theme { }
}
