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

            // The relative file name is resolved against the current working directory, not the
            // assembly location, so a different working directory can make this lookup fail.
            System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo("GalreTor.exe");
            this.labelVersion.Content = fileInfo.FileVersion;
        }
    }
}
