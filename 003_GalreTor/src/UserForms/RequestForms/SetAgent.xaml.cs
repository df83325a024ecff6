using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using GalreTor.UserControls.RequestControls;
using DaltaNia.Model;

namespace GalreTor.UserForms.RequestForms
{
    /// <summary>
    /// Interaction logic for SetAgent.xaml
    /// </summary>
    public partial class SetAgent : Window
    {
        /// <summary>
        /// Текущая заявка
        /// </summary>
        protected Request CurrentRequest;

        /// <summary>
        /// Текущий пользователь
        /// </summary>
        protected User CurrentUser;

        /// <summary>
        /// Результат выполенения операции
        /// </summary>
        public string ExecuteMessage;

        public SetAgent(Request currentRequest, User currentUser)
        {
            InitializeComponent();

            CurrentRequest = currentRequest;
            CurrentUser = currentUser;

            requestDetailsShortCtrl.Init(CurrentRequest);
        }

        private void DoSetAgent_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
