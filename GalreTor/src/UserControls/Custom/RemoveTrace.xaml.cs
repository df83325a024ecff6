/*
 * Lets a user remove the current trace of a request, bill or consolidation and pick the status the
 * object should take. Init must run first: it stores the scope, target and user, creates a
 * RemoveTraceFields holder as the DataContext of the status combo and comment box, loads the
 * statuses for the scope and shows the previous status. The remove button forces validation over
 * gridMain. Only when RemoveTraceFields reports no error does it call the matching model's
 * RemoveTrace and raise TraceRemoved.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using DaltaNia.Data;
using DaltaNia.Model;

namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Interaction logic for RemoveTrace.xaml
    /// </summary>
    public partial class RemoveTrace : UserControl
    {
        /// <summary>
        /// Raised after a remove that passed validation, with a RemoveTraceEventArgs holding the
        /// target object, the scope and the Status from DataFields.
        /// </summary>
        public event EventHandler TraceRemoved;

        /// <summary>
        /// The object whose trace is removed; its runtime type must match Scope, because Init and
        /// the click handler cast it by scope.
        /// </summary>
        public object RemoveTraceObj;
        public DaltaNia.Data.TraceScope Scope;
        protected RemoveTraceFields DataFields;
        /// <summary>
        /// Supplies the UserID passed to the model call.
        /// </summary>
        protected User CurrentUser;

        public RemoveTrace()
        {
            InitializeComponent();

        }

        public void Init(DaltaNia.Data.TraceScope scope, object removeTraceObj, User currentUser)
        {
            this.CurrentUser = currentUser;
            this.Scope = scope;
            this.RemoveTraceObj = removeTraceObj;

            // A fresh holder is created on each Init, so validation state from an earlier use is
            // discarded.
            DataFields = new RemoveTraceFields();

            this.comboBoxStatus.DataContext = DataFields;
            this.textBoxComment.DataContext = DataFields;


            // Scope is assigned above because the list is built from this.Scope. Index 0 is the
            // placeholder with ID 0, so the combo starts on an entry that fails validation.
            List<Status> bindList = GetComboBoxStatusBindCollection();
            this.comboBoxStatus.ItemsSource = bindList;
            this.comboBoxStatus.SelectedItem = bindList[0];

            // Shows PrevStatus.Name of the target, cast to the type named by the scope; a scope
            // with no case leaves the label unchanged.
            switch (scope)
            {
                case TraceScope.Request:
                    this.labelPrevStatus.Content = (removeTraceObj as DaltaNia.Data.Request).PrevStatus.Name;
                    break;
                case TraceScope.AgentInvoice:
                    this.labelPrevStatus.Content = (removeTraceObj as DaltaNia.Data.AgentInvoice).PrevStatus.Name;
                    break;
                case TraceScope.Bill:
                    this.labelPrevStatus.Content = (removeTraceObj as DaltaNia.Data.Bill).PrevStatus.Name;
                    break;
                case TraceScope.Consolidation:
                    this.labelPrevStatus.Content = (removeTraceObj as DaltaNia.Data.Consolidation).PrevStatus.Name;
                    break;
                case TraceScope.Invoice:
                    this.labelPrevStatus.Content = (removeTraceObj as DaltaNia.Data.Invoice).PrevStatus.Name;
                    break;
            }
        }

        protected List<Status> GetComboBoxStatusBindCollection()
        {
            List<Status> res = new List<Status>();

            // Placeholder entry with ID 0; RemoveTraceFields treats a Status with ID 0 as not
            // chosen.
            res.Insert(0, new Status(0, "Выберите значение", String.Empty, true, System.Drawing.Color.Red, false, StatusScope.Request));

            // Each trace scope maps to the status scope of the same name; a scope not listed keeps
            // the AgentInvoice default.
            DaltaNia.Data.StatusScope statusScope = DaltaNia.Data.StatusScope.AgentInvoice;
            switch (this.Scope)
            {
                case TraceScope.Request: statusScope = StatusScope.Request; break;
                case TraceScope.Invoice: statusScope = StatusScope.Invoice; break;
                case TraceScope.Consolidation: statusScope = StatusScope.Consolidation; break;
                case TraceScope.Bill: statusScope = StatusScope.Bill; break;
                case TraceScope.AgentInvoice: statusScope = StatusScope.AgentInvoice; break;
            }
            res.AddRange(StatusModel.GetByScope(statusScope));
           
            return res;
        }

        //forced validation :) 
        //http://stackoverflow.com/questions/143601/programmatically-force-validation-in-wpf
        private void ForceValidateElements(StackPanel stackPanel)
        {
            // Recurses only into nested StackPanels, pushing TextBox.Text and
            // ComboBox.SelectedItem bindings to their source so the IDataErrorInfo checks run
            // again. A control without such a binding throws inside the try and is skipped.
            foreach (FrameworkElement fe in stackPanel.Children)
            {
                if (fe is StackPanel)
                {
                    StackPanel sp = fe as StackPanel;
                    ForceValidateElements(sp);
                }

                if (fe is TextBox)
                {
                    try
                    {
                        TextBox tb = fe as TextBox;
                        tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception) { }
                }

                if (fe is ComboBox)
                {
                    try
                    {
                        ComboBox cb = fe as ComboBox;
                        cb.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                    }
                    catch { }
                }
            }
        }
        private void ForceValidate()
        {
            // The flag goes on before the pushes, because the holder reports no errors while it is
            // false.
            DataFields.UseImmidiateValidation = true;

            // Only StackPanels placed directly in gridMain are walked.
            foreach (FrameworkElement fe in this.gridMain.Children)
            {
                if (fe is StackPanel)
                {
                    ForceValidateElements(fe as StackPanel);
                }
            }
        }

        private void buttonDoRemoveTrace_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();

            // IsError re-reads every rule now that immediate validation is on, so an unchosen
            // status or an empty comment stops the remove here.
            if (DataFields.IsError == false)
            {
                Status tStatus = this.comboBoxStatus.SelectedItem as Status;

                // Only Request, Bill and Consolidation reach a model call here.
                switch (this.Scope)
                {
                    case TraceScope.Request:
                        DaltaNia.Data.Request req = (DaltaNia.Data.Request)this.RemoveTraceObj;
                        RequestModel.RemoveTrace(req, tStatus, this.CurrentUser.UserID);
                        break;
                    case TraceScope.Bill:
                        DaltaNia.Data.Bill bill = (DaltaNia.Data.Bill)this.RemoveTraceObj;
                        BillModel.RemoveTrace(bill, tStatus, this.CurrentUser.UserID);
                        break;
                    case TraceScope.Consolidation:
                        DaltaNia.Data.Consolidation cons = (DaltaNia.Data.Consolidation)this.RemoveTraceObj;
                        ConsolidationModel.RemoveTrace(cons, tStatus, this.CurrentUser.UserID);
                        break;
                }

                // The event carries the Status held in DataFields and is raised only when there is
                // a subscriber.
                if (this.TraceRemoved != null)
                {
                    RemoveTraceEventArgs args = new RemoveTraceEventArgs(this.RemoveTraceObj, this.Scope, DataFields.Status);
                    TraceRemoved(this, args);
                }
            }
        }
    }
}
