/*
 * Lets the user pick a client contragent through an autocomplete box, or mark the client as a
 * private person with a checkbox. Both controls bind to one fields object made in the constructor.
 * Init writes into that object and refreshes the controls from it. User choices raise
 * ValueSelected with the chosen contragent or null. ForceValidate turns on validation and then
 * pushes the box's selection back, so a missing value can show as an error.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Логика взаимодействия для ClientSelect.xaml
    /// </summary>
    public partial class ClientSelect : UserControl
    {
        protected ClientSelectFields csfObj;

        /// <summary>
        /// Raised with a ClientSelectEventArgs holding the chosen contragent, or null when the
        /// private-person box is checked.
        /// </summary>
        public EventHandler ValueSelected;

        public Contragent SelectedObj
        {
            get
            {
                // A checked private-person box wins: null is returned even if a contragent was
                // picked earlier.
                if (IsPrivatePerson.IsChecked == true)
                    return null;
                else
                    return csfObj.Contragent;
            }
        }

        public ClientSelect()
        {
            InitializeComponent();

            loadData();
        }

        private void loadData()
        {
            csfObj = new ClientSelectFields();
            this.autoComplete.DataContext = csfObj;
            this.IsPrivatePerson.DataContext = csfObj;
        }

        /// <summary>
        /// Sets the bound values and refreshes the suggestion box and checkbox from them.
        /// </summary>
        public void Init(Contragent cObj, bool isPrivatePerson)
        {
            csfObj.Contragent = cObj;
            csfObj.IsPrivatePerson = isPrivatePerson;
            // The fields are set first so that UpdateTarget copies the new values into the
            // controls; the ?. skips a property that has no binding.
            this.IsPrivatePerson.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateTarget();
            this.autoComplete.GetBindingExpression(AutoCompleteBox.SelectedItemProperty)?.UpdateTarget();
        }

        private void autoComplete_Populating(object sender, PopulatingEventArgs e)
        {
            string txt = this.autoComplete.Text.Trim();

            // A search needs four or more characters after trimming: "Ivan" searches, while "Iva"
            // leaves the suggestions unchanged.
            if (txt.Length > 3)
            {                
                // Only clients whose SubLevelsActive is 0 are offered.
                List<Contragent> lst = ContragentModel.Search(txt, ContragentType.Client, false, false).Where(p => p.SubLevelsActive == 0).ToList();

                this.autoComplete.ItemsSource = lst;

                this.autoComplete.PopulateComplete();
            }
        }

        private void IsPrivatePerson_Checked(object sender, RoutedEventArgs e)
        {
            if (IsPrivatePerson.IsChecked == true)
            {
                if(ValueSelected != null)
                {
                    ClientSelectEventArgs args = new ClientSelectEventArgs(null);

                    ValueSelected(this, args);
                }
            } else
            {
                // Reached when the box is not checked; a missing or non-Contragent selection is
                // sent as null.
                Contragent cObj = autoComplete.SelectedItem as Contragent;

                if (ValueSelected != null)
                {
                    ClientSelectEventArgs args = new ClientSelectEventArgs(cObj);

                    ValueSelected(this, args);
                }
            }
        }

        /// <summary>
        /// Walks nested StackPanels depth-first and pushes each AutoCompleteBox's SelectedItem to
        /// its source. A box without that binding gives a null expression, and the catch swallows
        /// the resulting exception.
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
            // Set before the walk so that values pushed by UpdateSource are validated with the
            // flag already on.
            csfObj.UseImmidiateValidation = true;

            ForceValidateElements(MainContainer);
        }

        private void autoComplete_DropDownClosed(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            // Closing the drop-down with nothing selected raises no event.
            if (autoComplete.SelectedItem != null)
            {
                Contragent cObj = autoComplete.SelectedItem as Contragent;

                if (ValueSelected != null)
                {
                    ClientSelectEventArgs args = new ClientSelectEventArgs(cObj);

                    ValueSelected(this, args);
                }
            }
        }
    }

    /// <summary>
    /// IDataErrorInfo source for the contragent box. Its indexer reports a required-field message
    /// for "Contragent" when the value is null, but only after UseImmidiateValidation is set, so a
    /// fresh form shows no error. Error is always null, and the setter raises no change notice.
    /// </summary>
    public class ContragentSelectFields : IDataErrorInfo
    {
        public bool UseImmidiateValidation;

        private Contragent _contragent;

        public Contragent Contragent
        {
            get { return _contragent; }
            set { _contragent = value; }
        }

        public string Error => null;

        public ContragentSelectFields()
        {
            Contragent = null;
        }

        public string this[string columnName]
        {
            get
            {
                if (!UseImmidiateValidation) return null;

                string result = null;
                try
                {
                    switch (columnName)
                    {
                        case "Contragent":
                            if (Contragent == null)
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            break;
                    }
                }
                catch { }

                return result;
            }
        }
    }

    /// <summary>
    /// Carries the picked contragent to ValueSelected handlers; null is allowed.
    /// </summary>
    public class ContragentSelectEventArgs : EventArgs
    {
        private Contragent _cObj;
        public Contragent cObj
        {
            get { return _cObj; }
            set { _cObj = value; }
        }

        public ContragentSelectEventArgs(Contragent contragentObj)
        {
            cObj = contragentObj;
        }
    }
}
