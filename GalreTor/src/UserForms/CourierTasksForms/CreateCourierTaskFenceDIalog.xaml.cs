/*
 * Window for creating a courier fence task, either for a request passed in by the caller or for
 * one the user finds by number. With a request given, the embedded control is initialised at once
 * and the search panel is locked. Without one, the control stays disabled until a search finds the
 * request, the user is allowed to act on it, and its status permits a courier task. When the
 * control raises CourierTaskCreated, the dialog stores a message and a success flag for the parent
 * and closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DaltaNia.Data;
using DaltaNia.Model;

using GalreTor.UserControls.CourierTasksControls;

namespace GalreTor.UserForms.CourierTasksForms
{
    /// <summary>
    /// Interaction logic for CreateCourierTaskFenceDIalog.xaml
    /// </summary>
    public partial class CreateCourierTaskFenceDIalog : Window
    {
        /// <summary>
        /// Only the constructor assigns this; a request found by search is passed straight to the
        /// control, so after a search this field stays null.
        /// </summary>
        protected Request CurrentRequest;
        protected User CurrentUser;

        /// <summary>
        /// Read by the parent after the window closes; stays null if the window is closed without a
        /// task being created.
        /// </summary>
        public string ExecuteMessage; // сообщение, которое будет отображать родительская форма
        /// <summary>
        /// Stays false unless the control reports a created task, so the parent can tell success
        /// from a plain close.
        /// </summary>
        public bool IsCourierTaskFenceCreated; // была ли создана задача курьеру

        // ----------------------------------------------------------------------------------------
        public CreateCourierTaskFenceDIalog(Request currentRequest, User currentUser)
        {
            InitializeComponent();

            CurrentUser = currentUser;
            CurrentRequest = currentRequest;

            // One subscription covers both modes, because the same control instance is initialised
            // either here or later by the search.
            createCourierTaskFenceCtrl.CourierTaskCreated += new EventHandler(createCourierTaskFenceCtrl_CourierTaskCreated);

            if (CurrentRequest != null)
            {
                this.Title += " к заявке №" + CurrentRequest.ID;
                createCourierTaskFenceCtrl.Init(CurrentRequest, CurrentUser, null);

                // поиск заявки по номеру
                stackPanelSearch.IsEnabled = false;
                // The search box only displays the given number here, since its panel is disabled
                // and cannot start a new search.
                textBoxRequestID.Text = currentRequest.ID.ToString();
            }
            else
            {
                createCourierTaskFenceCtrl.IsEnabled = false;

                textBoxRequestID.Focus();
            }
        }

        /// <summary>
        /// создана курьерская задача
        /// </summary>
        protected void createCourierTaskFenceCtrl_CourierTaskCreated(object sender, EventArgs e)
        {
            ExecuteMessage = "Задача курьеру на забор создана";
            IsCourierTaskFenceCreated = true;
            // DialogResult is not set, so ShowDialog returns false even on success; the parent has
            // to check IsCourierTaskFenceCreated instead.
            this.Close();
        }

        /// <summary>
        /// поиск заявки по номеру
        /// </summary>
        private void buttonDoSearchByID_Click(object sender, RoutedEventArgs e)
        {
            // Input made only of spaces counts as empty and gets the prompt rather than a lookup.
            if (textBoxRequestID.Text.Trim() != "")
            {
                try
                {
                    // Non-numeric text such as "12a", or a number beyond the int range, throws
                    // here and ends in the catch below.
                    int requestID = Convert.ToInt32(textBoxRequestID.Text.Trim());

                    Request rObj = DaltaNia.Model.RequestModel.GetById(requestID);
                    if (rObj != null)
                    {
                        // поиск прошел
                        // но, может быть, данный пользователь не сможет назначить задачу в этой заявке

                        // если пользьватель является модератором, то да
                        bool canCreateCourierTaskFence = CurrentUser.IsUserInRole(RoleArticul.Administrator);

                        // или, может быть, это агент, которому назначена данная выставка
                        if (false == canCreateCourierTaskFence)
                        {
                            // A non-administrator qualifies only through an agent contragent
                            // linked to this user whose ID equals the request's AgentID; a request
                            // with no agent is refused.
                            List<DaltaNia.Data.Contragent> contragents = DaltaNia.Model.ContragentModel.GetByUserId(CurrentUser.UserID, ContragentType.Agent, false, false);
                            if (rObj.AgentID != null && contragents.Find(p => p.ID == rObj.AgentID.Value) != null) canCreateCourierTaskFence = true;
                        }

                        if (canCreateCourierTaskFence)
                        {
                            // Permission alone is not enough: the request's status must also allow
                            // the SetCourierTask action for this user.
                            if (RequestModel.CheckPossibleAction(rObj, RequestAvaliableActions.SetCourierTask, CurrentUser.UserID))
                            {
                                createCourierTaskFenceCtrl.Init(rObj, CurrentUser, null);
                                // The search panel stays enabled, so a later search can
                                // re-initialise the control with a different request.
                                createCourierTaskFenceCtrl.IsEnabled = true;
                            }
                            else
                            {
                                MessageBox.Show("Заявке со статусом " + rObj.StatusName + " не может быть назначена задача");
                            }
                        }
                        else
                        {
                            MessageBox.Show("Заявка назначена другому агенту");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Заявка с таким номером не найдена");
                    }
                }
                catch
                {
                    // Any exception raised inside the try block ends here, not only a failed
                    // number conversion, and shows this message.
                    MessageBox.Show("Номер заявки должен быть числом");
                }
            }
            else
            {
                MessageBox.Show("Введите номер заявки");
            }
        }        
    }
}
