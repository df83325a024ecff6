/*
 * Lets the user pick any contragent through an autocomplete box, narrowed by three scope
 * checkboxes for client, agent and carrier. Search results from ContragentModel are filtered by
 * whichever scope box is checked. Closing the drop-down on a choice raises ValueSelected with a
 * ContragentSelectEventArgs. Init sets the scope and shows a starting contragent by its
 * FullTreeName, and ForceValidate turns on validation in the shared ContragentSelectFields and
 * pushes the box's selection into it.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Логика взаимодействия для ContragentSelect.xaml
    /// </summary>
    public partial class ContragentSelect : UserControl
    {
        public event EventHandler ValueSelected;

        bool _isSelect;

        /// <summary>
        /// Binding source for the box; SelectedObj reads straight from it, so it holds whatever
        /// Init or the binding last wrote.
        /// </summary>
        protected ContragentSelectFields csfObj;

        public Contragent SelectedObj
        {
            get { return csfObj.Contragent; }
        }

        public bool IsSelect
        {
            get { return _isSelect; }
            set { _isSelect = value; }
        }

        public ContragentSelectScope Scope
        {
            get
            {
                // Falls through to Carrier when neither Client nor Agent is checked, even if
                // ScopeCarrier is unchecked too.
                if (ScopeClient.IsChecked == true)
                    return ContragentSelectScope.Client;
                else if (ScopeAgent.IsChecked == true)
                {
                    return ContragentSelectScope.Agent;
                }
                else
                {
                    return ContragentSelectScope.Carrier;
                }
            }
        }

        public ContragentSelect()
        {
            InitializeComponent();
            loadData();
        }

        private void loadData()
        {
            csfObj = new ContragentSelectFields();
            this.autoComplete.DataContext = csfObj;
        }

        public void Init(ContragentSelectScope scope, Contragent cObj)
        {
            // Each case checks exactly one scope box; a scope value outside the three leaves the
            // boxes as they were.
            switch (scope)
            {
                case ContragentSelectScope.Agent:
                    this.ScopeAgent.IsChecked = true;
                    ScopeClient.IsChecked = false;
                    this.ScopeCarrier.IsChecked = false;
                    break;
                case ContragentSelectScope.Carrier:
                    this.ScopeAgent.IsChecked = false;
                    this.ScopeClient.IsChecked = false;
                    ScopeCarrier.IsChecked = true;
                    break;
                case ContragentSelectScope.Client:
                    this.ScopeAgent.IsChecked = false;
                    ScopeClient.IsChecked = true;
                    this.ScopeCarrier.IsChecked = false;
                    break;
            }

            csfObj.Contragent = cObj;

            if (cObj != null)
            {
                // Only the text is set, not SelectedItem, so the box shows the name while the
                // stored contragent comes from csfObj.
                autoComplete.Text = cObj.FullTreeName;
            }
            else
                autoComplete.Text = string.Empty;
        }

        private void autoComplete_Populating(object sender, PopulatingEventArgs e)
        {
            string txt = this.autoComplete.Text.Trim();

            if (txt.Length > 3)
            {
                // Fetches every contragent type and narrows by scope afterwards. With no scope box
                // checked no filter applies, unlike Scope, which then reports Carrier.
                List<Contragent> lst = ContragentModel.Search(txt, ContragentType.All, false, false);

                if (ScopeClient.IsChecked == true)
                {
                    lst = lst.Where(p => p.IsClient).ToList();
                }
                else if (ScopeAgent.IsChecked == true)
                {
                    lst = lst.Where(p => p.IsAgent).ToList();
                }
                else if (ScopeCarrier.IsChecked == true)
                {
                    lst = lst.Where(p => p.IsCarrier).ToList();
                }

                this.autoComplete.ItemsSource = lst;

                this.autoComplete.PopulateComplete();
            }
        }

        /// <summary>
        /// Depth-first over nested StackPanels; a missing SelectedItem binding ends up in the empty
        /// catch, and that box is skipped.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement fe in stackPanel.Children)
            {
                if (fe is StackPanel)
                {
                    StackPanel stackFrameWork = fe as StackPanel;
                    ForceValidateElements(stackFrameWork);
                }

                if (fe is AutoCompleteBox)
                {
                    try
                    {
                        AutoCompleteBox tb = (AutoCompleteBox)fe;

                        BindingExpression exp = tb.GetBindingExpression(AutoCompleteBox.SelectedItemProperty);

                        exp.UpdateSource();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        public void ForceValidate()
        {
            // Set first: until it is, the ContragentSelectFields indexer returns null for every
            // column, so no required-field error can appear.
            csfObj.UseImmidiateValidation = true;

            ForceValidateElements(MainContainer);
        }

        private void autoComplete_DropDownClosing(object sender, System.Windows.Controls.RoutedPropertyChangingEventArgs<bool> e)
        {
            // Handled on closing, before the drop-down has closed; with no item selected nothing
            // is raised.
            if (autoComplete.SelectedItem != null)
            {
                Contragent cObj = autoComplete.SelectedItem as Contragent;

                if (ValueSelected != null)
                {
                    ContragentSelectEventArgs args = new ContragentSelectEventArgs(cObj);

                    ValueSelected(this, args);
                }
            }
        }
    }
}
