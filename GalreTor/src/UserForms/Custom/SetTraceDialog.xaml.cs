/*
 * Window that hosts the trace-setting control for one object of a given scope and reports back to
 * the parent. The constructor stores the arguments, initialises the control with them, subscribes
 * to TraceSetted and adds the object's number to the title. When the control reports a set trace,
 * the handler builds a confirmation for the same scope, sets DialogResult to true and closes. Five
 * scopes are handled, with Bill numbered by IDPub and the others by ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DaltaNia.Data;
using GalreTor.UserControls.Custom;

namespace GalreTor.UserForms.Custom
{
    /// <summary>
    /// Interaction logic for SetTraceDialog.xaml
    /// </summary>
    public partial class SetTraceDialog : Window
    {
        protected TraceScope Scope;
        /// <summary>
        /// Cast to the type matching Scope in both switches; a mismatched object makes the cast
        /// yield null.
        /// </summary>
        protected object SetTraceObj;
        protected User CurrentUser;

        public string ExecuteMessage; // сообщение, которое будет отображать родительская форма



        // ----------------------------------------------------------------------------------------
        public SetTraceDialog(TraceScope scope, object setTraceObj, User currentUser)
        {
            InitializeComponent();        

            Scope = scope;
            SetTraceObj = setTraceObj;
            CurrentUser = currentUser;

            // The fields are assigned first because this call passes them rather than the
            // constructor arguments.
            setTraceCtrl.Init(Scope, SetTraceObj, CurrentUser);
            setTraceCtrl.TraceSetted += new EventHandler(setTraceCtrl_TraceSetted);

            // A scope outside the five cases leaves the title as it is.
            switch (Scope)
            {
                case TraceScope.AgentInvoice:
                    this.Title += ". Счет для агента № " + (SetTraceObj as AgentInvoice).ID;
                    break;

                case TraceScope.Bill:
                    this.Title += ". Накладная № " + (SetTraceObj as Bill).IDPub;
                    break;

                case TraceScope.Consolidation:
                    this.Title += ". Консолидация № " + (SetTraceObj as Consolidation).ID;
                    break;

                case TraceScope.Invoice:
                    this.Title += ". Счет № " + (SetTraceObj as Invoice).ID;                    
                    break;

                case TraceScope.Request:
                    this.Title += ". Заявка № " + (SetTraceObj as Request).ID;                    
                    break;
            }           

        }

        /// <summary>
        /// The parent should read ExecuteMessage only after ShowDialog returns true; for an
        /// unlisted scope it stays null.
        /// </summary>
        protected void setTraceCtrl_TraceSetted(object sender, EventArgs e)
        {
            switch (Scope)
            {                
                case TraceScope.AgentInvoice:
                    ExecuteMessage = "Счету для агента № " + (SetTraceObj as AgentInvoice).ID + " назначен трэйс";
                    break;

                case TraceScope.Bill:
                    ExecuteMessage = "накладной № " + (SetTraceObj as Bill).IDPub + " назначен трэйс";
                    break;

                case TraceScope.Consolidation:
                    ExecuteMessage = "Консолидации № " + (SetTraceObj as Consolidation).ID + " назначен трэйс";
                    break;

                case TraceScope.Invoice:
                    ExecuteMessage = "Счету № " + (SetTraceObj as Invoice).ID + " назначен трэйс";
                    break;

                case TraceScope.Request:
                    ExecuteMessage = "Заявке № " + (SetTraceObj as Request).ID + " назначен трэйс";
                    break;
            }

            // Setting DialogResult requires the window to have been opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

    }
}
