/*
 * Login window that checks the typed name and password through AspnetDBManager. On success it
 * stores the returned User in the application properties under "User", opens MainWindow and closes
 * itself. The button and the Enter key in either field all go through TryToLogin. A failed check
 * shows the returned message in a label, and any exception is shown in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using GalreTor.AspnetDB;
using DaltaNia.Data;
using DaltaNia.Model;
using System.Diagnostics;

namespace GalreTor
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {

        public  Login()
        {
            InitializeComponent();
            this.textBoxLogin.Focus();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;


            // Takes the file version of the assembly that holds App and appends it to the window
            // title.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);

            Title = Title + " " + myFileVersionInfo.FileVersion;
        }

        private void buttonTryToLogin_Click(object sender, RoutedEventArgs e)
        {
            TryToLogin();
        }

        protected void TryToLogin()
        {
            try
            {
                string message;
                // Both fields are trimmed, so leading and trailing spaces in the password are
                // ignored. A null result counts as a failed login, and message then holds the text
                // to show.
                User ActiveUser = new AspnetDBManager().TryToLogin(textBoxLogin.Text.Trim(), textBoxPassword.Password.Trim(), out message);
                if (ActiveUser != null)
                {
                    // Properties.Add fails if a "User" key already exists; that failure is caught
                    // below and shown in a message box.
                    Application.Current.Properties.Add("User", ActiveUser);
                    MainWindow win = new MainWindow();
                    win.Show();
                    this.Close();
                }
                else
                {
                    this.labelErrorMessage.Content = message;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void textBoxLogin_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the login box submits, just as the button does.
            if (e.Key == Key.Enter)
            {
                TryToLogin();
            }
        }

        private void textBoxPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TryToLogin();
            }
        }
    }
}
