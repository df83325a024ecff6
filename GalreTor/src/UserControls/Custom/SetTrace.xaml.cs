/*
 * Lets a user set a new trace type, with a comment, on a request, bill or consolidation. Init
 * stores the scope, target and user, makes a fresh SetTraceFields the DataContext of the trace
 * combo and comment box, and loads the scope's traces with a placeholder first. The set button
 * forces validation over gridMain's StackPanels. Only when SetTraceFields reports no error does it
 * call the scope's model SetTrace and raise TraceSetted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DaltaNia.Data;
using DaltaNia.Model;


namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Interaction logic for SetTrace.xaml
    /// </summary>
    public partial class SetTrace : UserControl
    {
        /// <summary>
        /// Raised after a set that passed validation, with a SetTraceEventArgs holding the target,
        /// the scope and the Trace from DataFields.
        /// </summary>
        public event EventHandler TraceSetted;

        /// <summary>
        /// Must be of the type matching Scope, because the click handler casts it by scope.
        /// </summary>
        public object SetTraceObj;
        public DaltaNia.Data.TraceScope Scope;
        protected SetTraceFields DataFields;
        protected User CurrentUser;

        public SetTrace()
        {
            InitializeComponent();
        }

        public void Init(DaltaNia.Data.TraceScope scope, object setTraceObj, User currentUser)
        {
            this.CurrentUser = currentUser;
            this.Scope = scope;
            this.SetTraceObj = setTraceObj;

            DataFields = new SetTraceFields();

            this.comboBoxTraceType.DataContext = DataFields;
            this.textBoxTraceComment.DataContext = DataFields;


            List<Trace> bindList = GetComboBoxTraceTypeBindCollection();
            this.comboBoxTraceType.ItemsSource = bindList;
            // Selecting index 0, the ID 0 placeholder, means validation fails until the user picks
            // a real trace.
            this.comboBoxTraceType.SelectedItem = bindList[0];
        }

        protected List<Trace> GetComboBoxTraceTypeBindCollection()
        {
            // The list from GetByScope is loaded first and the placeholder is then inserted at
            // index 0. Scope must already be set, which Init does before calling this.
            List<Trace> res = TraceModel.GetByScope(this.Scope, true);
            res.Insert(0, new Trace(0, TraceScope.Request, "Выберите значение", String.Empty, true, 0));
            return res;
        }

        //forced validation :) 
        //http://stackoverflow.com/questions/143601/programmatically-force-validation-in-wpf
        private void ForceValidateElements(StackPanel stackPanel)
        {
            // Recurses only into nested StackPanels, pushing TextBox.Text and
            // ComboBox.SelectedItem bindings so the holder's rules run; a control without a
            // binding throws and is skipped.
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
            // Turned on before the pushes, since the holder reports nothing while it is false.
            DataFields.UseImmidiateValidation = true;

            foreach (FrameworkElement fe in this.gridMain.Children)
            {
                if (fe is StackPanel)
                {
                    ForceValidateElements(fe as StackPanel);
                }
            }
        }

        private void buttonDoSetTrace_Click(object sender, RoutedEventArgs e)
        {
            ForceValidate();

            // Past this check Comment is not null, because IsError flags a null or empty Comment,
            // so the Trim calls below have a value.
            if (DataFields.IsError == false)
            {
                // The three models take different arguments: Request and Bill get IDs, with Bill
                // also given false, while Consolidation gets the object itself.
                switch (this.Scope)
                {
                    case TraceScope.Request:
                        DaltaNia.Data.Request req = (DaltaNia.Data.Request)this.SetTraceObj;
                        RequestModel.SetTrace(req.ID, DataFields.Trace.ID, DataFields.Comment.Trim(), this.CurrentUser.UserID);
                        break;
                    case TraceScope.Bill:
                        DaltaNia.Data.Bill bill = (DaltaNia.Data.Bill)this.SetTraceObj;
                        BillModel.SetTrace(bill.ID, DataFields.Trace.ID, DataFields.Comment.Trim(), this.CurrentUser.UserID, false);
                        break;
                    case TraceScope.Consolidation:
                        DaltaNia.Data.Consolidation cons = (DaltaNia.Data.Consolidation)this.SetTraceObj;
                        ConsolidationModel.SetTrace(cons, DataFields.Trace.ID, DataFields.Comment.Trim(), this.CurrentUser.UserID);
                        break;
                }

                // Raised only when there is a subscriber, for any scope that passed validation.
                if (this.TraceSetted != null)
                {
                    SetTraceEventArgs args = new SetTraceEventArgs(this.SetTraceObj, this.Scope, DataFields.Trace);
                    TraceSetted(this, args);
                }
            }
        }
    }
}
