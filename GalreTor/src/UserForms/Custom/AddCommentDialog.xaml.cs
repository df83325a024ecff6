/*
 * Window that hosts the comments control for one object of a given scope, lets the user add a
 * comment, and reports back to the parent. The constructor initialises the control, subscribes to
 * its CommentAdded event and adds the object's number to the title. The scope decides which type
 * the object is cast to: Bill shows IDPub, the other scopes show ID. When a comment is added, the
 * handler builds a matching confirmation, sets DialogResult to true and closes, so the parent
 * reads ExecuteMessage once ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DaltaNia.Data;
using GalreTor.UserControls.Custom;

namespace GalreTor.UserForms.Custom
{
    /// <summary>
    /// Interaction logic for AddCommentDialog.xaml
    /// </summary>
    public partial class AddCommentDialog : Window
    {
        /// <summary>
        /// Decides how ViewCommentsObj is cast in both switches; the object must be of the type
        /// that matches it.
        /// </summary>
        protected CommentsScope Scope;
        protected object ViewCommentsObj;
        protected User CurrentUser;
        
        public string ExecuteMessage; // сообщение, которое будет отображать родительская форма

        // ----------------------------------------------------------------------------------------
        public AddCommentDialog(CommentsScope scope, object viewCommentsObj, User currentUser)
        {
            InitializeComponent();

            // The control is initialised from the arguments directly, so this call does not depend
            // on the fields assigned below.
            viewCommentsCtrl.Init(scope, viewCommentsObj, currentUser);

            Scope = scope;
            ViewCommentsObj = viewCommentsObj;
            CurrentUser = currentUser;                        
            viewCommentsCtrl.CommentAdded += new EventHandler(viewCommentsCtrl_CommentAdded);
            
            // A scope not listed here leaves the title unchanged.
            switch (Scope)
            {                                    
                case CommentsScope.AgentInvoice:
                    this.Title += ". Счет для агента № " + (ViewCommentsObj as AgentInvoice).ID;
                    break;

                case CommentsScope.Bill:
                    this.Title += ". Накладная № " + (ViewCommentsObj as Bill).IDPub;
                    break;

                case CommentsScope.Consolidation:
                    this.Title += ". Консолидация № " + (ViewCommentsObj as Consolidation).ID;
                    break;

                case CommentsScope.Invoice:
                    this.Title += ". Счет № " + (ViewCommentsObj as Invoice).ID;
                    break;

                case CommentsScope.Request:
                    this.Title += ". Заявка № " + (ViewCommentsObj as Request).ID;
                    break;

                case CommentsScope.CourierTask:
                    this.Title += ". Задача курьеру № " + (ViewCommentsObj as CourierTask).ID;
                    break;                
            }
        }

        /// <summary>
        /// Uses the same scope-to-type mapping as the title switch; a scope not listed leaves
        /// ExecuteMessage null while the dialog still reports success.
        /// </summary>
        protected void viewCommentsCtrl_CommentAdded(object sender, EventArgs e)
        {
            switch (Scope)
            {                
                case CommentsScope.AgentInvoice:
                    ExecuteMessage = "Счету для агента № " + (ViewCommentsObj as AgentInvoice).ID + " добавлен комментарий";
                    break;

                case CommentsScope.Bill:
                    ExecuteMessage = "накладной № " + (ViewCommentsObj as Bill).IDPub + " добавлен комментарий";
                    break;

                case CommentsScope.Consolidation:
                    ExecuteMessage = "Консолидации № " + (ViewCommentsObj as Consolidation).ID + " добавлен комментарий";
                    break;

                case CommentsScope.Invoice:
                    ExecuteMessage = "Счету № " + (ViewCommentsObj as Invoice).ID + " добавлен комментарий";
                    break;

                case CommentsScope.Request:
                    ExecuteMessage = "Заявке № " + (ViewCommentsObj as Request).ID + " добавлен комментарий";
                    break;

                case CommentsScope.CourierTask:
                    ExecuteMessage = "Задаче курьеру № " + (ViewCommentsObj as CourierTask).ID + " добавлен комментарий";
                    break;
            }
            
            // Setting DialogResult is only allowed on a window opened with ShowDialog; with Show
            // it throws InvalidOperationException.
            this.DialogResult = true;
            this.Close();
        }

    }
}
