/*
 * Window that hosts the trace-removal control for one object of a given scope and reports back to
 * the parent. The constructor stores the arguments, initialises the control with them, subscribes
 * to TraceRemoved and adds the object's number to the title. When the control reports a removal,
 * the handler builds a confirmation for the same scope, sets DialogResult to true and closes. Five
 * scopes are handled, and Bill is numbered by IDPub while the others use ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DaltaNia.Data;
using GalreTor.UserControls.Custom;

namespace GalreTor.UserForms.Custom
{
    /// <summary>
    /// Interaction logic for RemoveTraceDialog.xaml
    /// </summary>
    public partial class RemoveTraceDialog : Window
    {
        protected TraceScope Scope;
        /// <summary>
        /// Cast to the type matching Scope in both switches; a mismatched object makes the cast
        /// yield null.
        /// </summary>
        protected object RemoveTraceObj;
        protected User CurrentUser;

        public string ExecuteMessage; // сообщение, которое будет отображать родительская форма



        // ----------------------------------------------------------------------------------------
        public RemoveTraceDialog(TraceScope scope, object setTraceObj, User currentUser)
        {
            InitializeComponent();        

            Scope = scope;
            RemoveTraceObj = setTraceObj;
            CurrentUser = currentUser;

            // The fields are assigned first because this call passes them rather than the
            // constructor arguments.
            removeTraceCtrl.Init(Scope, RemoveTraceObj, CurrentUser);
            removeTraceCtrl.TraceRemoved += new EventHandler(removeTraceCtrl_TraceRemoved);

            // A scope outside the five cases leaves the title as it is.
            switch (Scope)
            {
                case TraceScope.AgentInvoice:
                    this.Title += ". Счет для агента № " + (RemoveTraceObj as AgentInvoice).ID;
                    break;

                case TraceScope.Bill:
                    this.Title += ". Накладная № " + (RemoveTraceObj as Bill).IDPub;
                    break;

                case TraceScope.Consolidation:
                    this.Title += ". Консолидация № " + (RemoveTraceObj as Consolidation).ID;
                    break;

                case TraceScope.Invoice:
                    this.Title += ". Счет № " + (RemoveTraceObj as Invoice).ID;                    
                    break;

                case TraceScope.Request:
                    this.Title += ". Заявка № " + (RemoveTraceObj as Request).ID;                    
                    break;
            }           

        }

        /// <summary>
        /// The parent should read ExecuteMessage only after ShowDialog returns true; for an
        /// unlisted scope it stays null.
        /// </summary>
        protected void removeTraceCtrl_TraceRemoved(object sender, EventArgs e)
        {
            switch (Scope)
            {                
                case TraceScope.AgentInvoice:
                    ExecuteMessage = "Счету для агента № " + (RemoveTraceObj as AgentInvoice).ID + " снят трэйс";
                    break;

                case TraceScope.Bill:
                    ExecuteMessage = "накладной № " + (RemoveTraceObj as Bill).IDPub + " снят трэйс";
                    break;

                case TraceScope.Consolidation:
                    ExecuteMessage = "Консолидации № " + (RemoveTraceObj as Consolidation).ID + " снят трэйс";
                    break;

                case TraceScope.Invoice:
                    ExecuteMessage = "Счету № " + (RemoveTraceObj as Invoice).ID + " снят трэйс";
                    break;

                case TraceScope.Request:
                    ExecuteMessage = "Заявке № " + (RemoveTraceObj as Request).ID + " снят трэйс";
                    break;
            }

            // Setting DialogResult requires the window to have been opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

    }
}
