/*
 * Creates a courier task for a request. Init stores the request and user, builds a
 * CreateCourierTaskFenceFields object that becomes the DataContext of the input controls, and
 * fills the courier combo box from couriers matched to the place selected in the place selector.
 * Choosing a real courier in the combo box loads it into the courier selector. On the create
 * button, every binding is pushed to its source with immediate validation on, and the task is
 * added through CourierTaskModel only when the fields report no error and both courier and place
 * are set. Init must run before the button is clicked, because the click handler reads the state
 * that Init sets.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GalreTor.UserControls.CourierTasksControls
{
    public partial class CreateCourierTaskFence : UserControl
    {
        protected User CurrentUser;
        protected Request CurrentRequest;
        protected CreateCourierTaskFenceFields DataFields;
        /// <summary>
        /// Raised with a CreateCourierTaskFenceEventArgs that carries the ID returned by
        /// CourierTaskModel.Add.
        /// </summary>
        public EventHandler CourierTaskCreated;  
        public CreateCourierTaskFence()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The list always starts with a placeholder courier whose ID is 0. With no place selected,
        /// that placeholder is the only entry.
        /// </summary>
        public List<Courier> GetComboBoxAvaliableCouriersBindCollection()
        {
            List<Courier> retList = new List<Courier>();

            retList.Add(new Courier(0, null, "Выберите курьера из списка", String.Empty, String.Empty, String.Empty, null));

            Place p = this.placeSelectCtrl.SelectedObj;
            if (p != null)
            {
                // Scope starts as City. Because the checks below compare exact types, any other
                // Place type, including a subclass of Region or Country, is queried as a city.
                RegionsBindingScope scope = RegionsBindingScope.City;
                int objectID = p.ID;

                if (p.GetType() == typeof(City))
                {
                    scope = RegionsBindingScope.City;
                }
                else
                {
                    if (p.GetType() == typeof(Region))
                    {
                        scope = RegionsBindingScope.Region;
                    }
                    else
                    {
                        if (p.GetType() == typeof(Country))
                        {
                            scope = RegionsBindingScope.Country;
                        }
                    }
                }
                retList.AddRange(CourierManager.GetByPlaceID(objectID, scope, false));
            }

            return retList;
        }
        public void Init(Request currentRequest, User currentUser, Courier cObj = null)
        {
            this.CurrentUser = currentUser;
            this.CurrentRequest = currentRequest;

            // cObj is passed through to the fields object, and its value is not checked here.
            this.DataFields = new CreateCourierTaskFenceFields(this, this.CurrentRequest, cObj);

            this.comboBoxAvaliableCouriers.ItemsSource = this.GetComboBoxAvaliableCouriersBindCollection();
            // Index 0 is the placeholder, so the SelectionChanged handler skips
            // courierSelectCtrl.Init at this point.
            this.comboBoxAvaliableCouriers.SelectedIndex = 0;

            // The bindings that ForceValidate pushes with UpdateSource write into DataFields
            // through these DataContexts.
            this.textBoxAddress.DataContext = this.DataFields;
            this.textBoxContactName.DataContext = this.DataFields;
            this.dateTimePickedLoadingDate.DataContext = this.DataFields;
            this.textBoxContactCompany.DataContext = this.DataFields;
            this.textBoxEMail.DataContext = this.DataFields;
            this.textBoxWeight.DataContext = this.DataFields;
            this.textBoxPhone.DataContext = this.DataFields;
            this.textBoxNumberOfSeats.DataContext = this.DataFields;
            this.textBoxDescription.DataContext = this.DataFields;
        }
        /// <summary>
        /// Recurses into nested StackPanels. A CourierSelect or PlaceSelect found at any depth
        /// validates the named courierSelectCtrl or placeSelectCtrl, not the element itself. Errors
        /// are swallowed, for example when GetBindingExpression returns null because a control has
        /// no binding.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement element in stackPanel.Children)
            {
                if (element is StackPanel)
                {
                    StackPanel childStackPanel = element as StackPanel;
                    this.ForceValidateElements(childStackPanel);
                }

                if (element is GalreTor.UserControls.Custom.CourierSelect)
                {
                    try
                    {
                        this.courierSelectCtrl.ForceValidate();
                    }
                    catch
                    {
                    }
                }

                if (element is GalreTor.UserControls.Custom.PlaceSelect)
                {
                    try
                    {
                        this.placeSelectCtrl.ForceValidate();
                    }
                    catch
                    {
                    }
                }

                if (element is TextBox)
                {
                    try
                    {
                        TextBox tb = element as TextBox;
                        // Pushes the current text into DataFields, so a field the user never
                        // edited is still validated.
                        tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {
                        ;
                    }
                }

                if (element is ComboBox)
                {
                    try
                    {
                        ComboBox cb = element as ComboBox;
                        cb.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {
                        ;
                    }
                }

                if (element is Xceed.Wpf.Toolkit.DateTimePicker)
                {
                    try
                    {
                        Xceed.Wpf.Toolkit.DateTimePicker dtp = element as Xceed.Wpf.Toolkit.DateTimePicker;
                        dtp.GetBindingExpression(Xceed.Wpf.Toolkit.DateTimePicker.ValueProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {
                        ;
                    }
                }
            }
        }
        private void ForceValidate()
        {
            // The flag is set before any binding is pushed, so every update below runs with it on.
            this.DataFields.UseImmidiateValidation = true;

            // Only StackPanels placed directly in gridMain are walked, so controls sitting
            // directly in the grid are not pushed.
            foreach(FrameworkElement element in this.gridMain.Children)
            {
                if(element is StackPanel)
                {
                    this.ForceValidateElements(element as StackPanel);
                }
            }
        }
        private void ButtonDoCreateCourierTask_Click(object sender, RoutedEventArgs e)
        {
            this.ForceValidate();

            // Courier and Place are checked apart from IsError. When any check fails, nothing is
            // saved and no message is shown here.
            if (!this.DataFields.IsError && this.DataFields.Courier != null && this.DataFields.Place != null)
            {
                // The request ID is passed both as the object ID, with Request scope, and as a
                // string. The current user's ID appears in two positions, and the task is created
                // as Active.
                int insId = DaltaNia.Model.CourierTaskModel.Add(this.CurrentRequest.ID, CourierTaskObjectScope.Request, this.CurrentUser.UserID, this.DataFields.Courier.ID, false, CourierTaskStatus.Active, this.DataFields.ContactAddress, this.DataFields.LoadingDate, this.DataFields.Place.ID, this.DataFields.PlaceScope, this.DataFields.IsHighPriority, this.DataFields.ContactName, this.DataFields.EMail, this.DataFields.Phone, this.DataFields.Description, this.DataFields.ContactCompany, null, this.DataFields.NumberOfSeats_Value, this.DataFields.Weight_Value, this.CurrentRequest.ID.ToString(), this.CurrentUser.UserID);
                // The event fires only after Add returns, so handlers receive the new task's ID.
                if (this.CourierTaskCreated != null)
                {
                    CreateCourierTaskFenceEventArgs args = new CreateCourierTaskFenceEventArgs(insId);
                    this.CourierTaskCreated(this, args);
                }
            }            
        }
        private void comboBoxAvaliableCouriers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Courier courierObj = this.comboBoxAvaliableCouriers.SelectedItem as Courier;
            if (courierObj != null)
            {
                // ID 0 marks the placeholder, so choosing it leaves the courier selector as it
                // was.
                if (courierObj.ID != 0)
                {
                    this.courierSelectCtrl.Init(courierObj);
                }
            }
        }
    }
    /// <summary>
    /// Carries the ID of the courier task that was just created to CourierTaskCreated handlers.
    /// </summary>
    public class CreateCourierTaskFenceEventArgs : EventArgs
    {
        public int CourierTaskID;
        public CreateCourierTaskFenceEventArgs(int courierTaskId)
        {
            this.CourierTaskID = courierTaskId;
        }
    }    
}
