/*
 * Shows the about window and fills its version label with the file version of the assembly that
 * contains App.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalreTor.UserForms.Other
{
    /// <summary>
    /// Interaction logic for AboutProgram.xaml
    /// </summary>
    public partial class AboutProgram : Window
    {
        public AboutProgram()
        {
            InitializeComponent();

            // FileVersion comes from the file's version resource and can be null, leaving the
            // label empty.
            System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);
            this.labelVersion.Content = fileInfo.FileVersion;
        }
    }
}
