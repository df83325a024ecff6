/*
 * Catches exceptions left unhandled on the UI dispatcher and reports each one in an error message
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalreTor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops WPF from shutting the application down.
            e.Handled = true;
        }
    }
}
