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
            contragentSelectCtrl.Init(UserControls.Custom.ContragentSelectScope.Agent, null);
        }

        private void DoSetAgent_Click(object sender, RoutedEventArgs e)
        {
            // Without a chosen agent the selector shows its required-field error and nothing is saved.
            contragentSelectCtrl.ForceValidate();
            Contragent agent = contragentSelectCtrl.SelectedObj;
            if (agent != null)
            {
                RequestModel.SetAgent(CurrentRequest.ID, agent.ID, CurrentUser.UserID);
                ExecuteMessage = "Заявке № " + CurrentRequest.ID + " назначен агент " + agent.Name;
                DialogResult = true;
            }
        }
    }
}
