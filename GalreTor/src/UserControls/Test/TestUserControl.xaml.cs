/*
 * Handlers for a test control that keeps the given user, calls TestModel.DoTest on a button click
 * and then deliberately raises a runtime exception.
 */
using System.Windows;
using System.Windows.Controls;

using DaltaNia.Manager;
using DaltaNia.Model;
using DaltaNia.Data;

namespace GalreTor.UserControls.Test
{
    /// <summary>
    /// Логика взаимодействия для TestUserControl.xaml
    /// </summary>
    public partial class TestUserControl : UserControl
    {
        /// <summary>
        /// Текущий пользователь.
        /// </summary>
        protected User CurrentUser = null;

        public TestUserControl(User currentUser)
        {
            InitializeComponent();
            // The stored user is not read anywhere in this class.
            CurrentUser = currentUser;

        }

        private void buttonDoCreateException_Click(object sender, RoutedEventArgs e)
        {
            TestModel.DoTest();
            int zero = 0;
            // Integer division by a zero variable throws DivideByZeroException at runtime, so the
            // result is never assigned.
            double result = 5 / zero;
        }
    }
}
