/*
 * Lets the user pick a courier through an autocomplete box bound to a CourierSelectFields object,
 * with suggestions from CourierManager.SearchByName. When the drop-down closes on a choice, a
 * ValueSelected event carries a CourierSelectEventArgs. Init shows a starting courier by its full
 * name, and ForceValidate enables the required-field check before pushing the selection into the
 * fields object. The same file defines validation fields and event args for place selection, which
 * follow the same pattern with a Place value and an ID plus RegionsBindingScope.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Логика взаимодействия для CourierSelect.xaml
    /// </summary>
    public partial class CourierSelect : UserControl
    {
        public event EventHandler ValueSelected;

        protected CourierSelectFields DataFields;

        /// <summary>
        /// Reads the fields object, which holds what Init or the box's binding last stored; it is
        /// null until a courier is set.
        /// </summary>
        public Courier SelectedObj
        {
            get { return DataFields.Courier; }
        }

        public CourierSelect()
        {
            InitializeComponent();
            DataFields = new CourierSelectFields();
            this.autoComplete.DataContext = this.DataFields;            
        }

        public void Init(Courier cObj)
        {
            // A null courier leaves both the stored courier and the box text as they were, so
            // Init(null) cannot clear a previous choice.
            if(cObj != null)
            {
                DataFields.Courier = cObj;
                this.autoComplete.Text = DataFields.Courier.FullName;
            }            
        }

        private void autoComplete_Populating(object sender, PopulatingEventArgs e)
        {
            string txt = this.autoComplete.Text.Trim();

            // Four or more characters after trimming start a search; shorter text changes nothing.
            if (txt.Length > 3)
            {
                List<Courier> lst = CourierManager.SearchByName(txt.Trim(), false);

                this.autoComplete.ItemsSource = lst;

                this.autoComplete.PopulateComplete();

            }
        }

        /// <summary>
        /// Recurses into nested StackPanels and pushes each AutoCompleteBox's SelectedItem to its
        /// source; failures, such as a box with no such binding, are swallowed.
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
            // Must precede the walk: while false, CourierSelectFields reports no error for any
            // column.
            DataFields.UseImmidiateValidation = true;

            ForceValidateElements(MainContainer);
        }

        private void autoComplete_DropDownClosing(object sender, System.Windows.Controls.RoutedPropertyChangingEventArgs<bool> e)
        {
            // A choice that is not a Courier is passed on as null.
            if (autoComplete.SelectedItem != null)
            {
                Courier cObj = autoComplete.SelectedItem as Courier;

                if (ValueSelected != null)
                {
                    CourierSelectEventArgs args = new CourierSelectEventArgs(cObj);

                    ValueSelected(this, args);
                }
            }
        }
    }

    /// <summary>
    /// Validation source for the courier box. After UseImmidiateValidation is set, a null Courier
    /// yields the required-field message for "Courier". Every other column, and every column before
    /// the flag is set, yields null.
    /// </summary>
    public class CourierSelectFields : IDataErrorInfo
    {
        public bool UseImmidiateValidation;

        private Courier _courier;

        public Courier Courier
        {
            get { return _courier; }
            set { _courier = value; }
        }

        /// <summary>
        /// Error is always null; only per-column messages are given.
        /// </summary>
        public string Error => null;

        public CourierSelectFields()
        {
            Courier = null;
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
                        case "Courier":
                            if (Courier == null)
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

    public class CourierSelectEventArgs : EventArgs
    {
        private Courier _courier;

        public Courier Courier
        {
            get { return _courier; }
            set { _courier = value; }
        }

        public CourierSelectEventArgs(Courier courier)
        {
            Courier = courier;
        }
    }

    /// <summary>
    /// Carries a selected place's ID together with the RegionsBindingScope it was chosen in.
    /// </summary>
    public class PlaceSelectEventArgs : EventArgs
    {
        public RegionsBindingScope Scope;

        private int _id;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public PlaceSelectEventArgs(int id, RegionsBindingScope scope)
        {
            ID = id;
            this.Scope = scope;
        }
    }

    /// <summary>
    /// Same required-field rule as CourierSelectFields, applied to the "Place" column.
    /// </summary>
    public class PlaceSelectFields : IDataErrorInfo
    {
        public bool UseImmidiateValidation;

        private Place _place;

        public Place Place
        {
            get { return _place; }
            set { _place = value; }
        }

        public string Error => null;

        public PlaceSelectFields()
        {
            Place = null;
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
                        case "Place":
                            if (Place == null)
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
}
