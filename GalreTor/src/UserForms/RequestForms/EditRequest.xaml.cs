/*
 * Edits an existing request in a window whose input controls are bound to an EditRequestFields
 * helper built in the constructor from the request being edited. On the edit button, ForceValidate
 * first turns on the helper's immediate validation and then walks the grid's stack panels, pushing
 * each bound value back to its source. Only when the helper then reports no error is
 * RequestToUpdate sent to RequestModel.Upd with the current user's ID. After that the public
 * result fields are set and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Model;
using GalreTor.UserControls.Custom;
using GalreTor;

namespace GalreTor.UserForms.RequestForms
{
    /// <summary>
    /// Interaction logic for EditRequest.xaml
    /// </summary>
    public partial class EditRequest : Window
    {
        protected DaltaNia.Data.User CurrentUser;
        protected DaltaNia.Data.Request CurrentRequest;
        /// <summary>
        /// Set only after a successful update; it stays null if the window is closed any other way.
        /// </summary>
        public string ExecuteMessage;
        protected EditRequestFields DataFields;
        /// <summary>
        /// Stays false unless RequestModel.Upd returns without throwing and the window closes
        /// through the edit button.
        /// </summary>
        public bool IsEditSuccess;

        #region EditRequest
        public EditRequest(DaltaNia.Data.User currentUser, DaltaNia.Data.Request currentRequest)
        {
            InitializeComponent();

            this.CurrentUser = currentUser;
            this.CurrentRequest = currentRequest;

            // Must come after InitializeComponent, because the EditRequestFields constructor reads
            // and initializes the selector controls and radio buttons of this form.
            this.DataFields = new EditRequestFields(this.CurrentRequest, this);

            // The DataContext is set on each bound control rather than on the window, so only
            // these controls resolve their bindings against DataFields.
            this.textBoxRequestPhone.DataContext = this.DataFields;
            this.textBoxRequestSender.DataContext = this.DataFields;
            this.textBoxRequestLFP.DataContext = this.DataFields;
            this.textBoxRequestEMail.DataContext = this.DataFields;
            this.textBoxRequestAddress.DataContext = this.DataFields;
            this.textBoxRequestWeight.DataContext = this.DataFields;
            this.textBoxRequestDescription.DataContext = this.DataFields;
            this.dateTimePickedRequestLoadingDate.DataContext = this.DataFields;

            this.Title += " " + CurrentRequest.ID;
        }
        #endregion

        #region ClicksFunction
        private void ButtonDoEditRequest_Click(object sender, RoutedEventArgs e)
        {
            // Must run before IsError is read, because the indexer returns null for every property
            // until UseImmidiateValidation is switched on.
            this.ForceValidate();

            // With any error the window stays open and nothing is saved.
            if (!this.DataFields.IsError)
            {
                DaltaNia.Model.RequestModel.Upd(this.DataFields.RequestToUpdate, CurrentUser.UserID);
                this.ExecuteMessage = "Изменена заявка № " + CurrentRequest.ID + ". ";
                this.IsEditSuccess = true;
                this.Close();
            }
        }
        #endregion

        #region ValidateFUnction
        /// <summary>
        /// Walks one panel's children and recurses into nested StackPanels; for the custom
        /// selectors it validates the named field of this form, not the element found, so several
        /// selectors of one type all validate the same control.
        /// </summary>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            foreach (FrameworkElement frameworkElement in stackPanel.Children)
            {
                if (frameworkElement is StackPanel)
                {
                    StackPanel tempPanel = frameworkElement as StackPanel;
                    ForceValidateElements(tempPanel);
                }
                if (frameworkElement is ClientSelect)
                {
                    // Exceptions from the selector's validation are swallowed so the walk
                    // continues.
                    try
                    {
                       this.clientSelectCtrl_Request.ForceValidate();
                    }
                    catch
                    {
                    }
                }
                else if (frameworkElement is ContragentSelect)
                {
                    try
                    {
                        this.contragentSelectCtrl_Request.ForceValidate();
                    }
                    catch
                    {
                    }
                }
                else if (frameworkElement is PlaceSelect)
                {
                    try
                    {
                        this.placeSelectCtrl_Request.ForceValidate();
                    }
                    catch
                    {
                    }
                }
                else if (frameworkElement is TextBox)
                {
                    try
                    {
                        TextBox textBoxElement = frameworkElement as TextBox;
                        // GetBindingExpression returns null for a box without a binding, and the
                        // resulting exception is caught, so unbound text boxes are simply skipped.
                        textBoxElement.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {

                    }
                }
                else if (frameworkElement is ComboBox)
                {
                    try
                    {
                        ComboBox cb = frameworkElement as ComboBox;
                        cb.GetBindingExpression(Selector.SelectedItemProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {

                    }
                }
                else if (frameworkElement is Xceed.Wpf.Toolkit.DateTimePicker)
                {
                    try
                    {
                        Xceed.Wpf.Toolkit.DateTimePicker cb = frameworkElement as Xceed.Wpf.Toolkit.DateTimePicker;
                        // The DateTimePicker's value property is declared on its generic base
                        // UpDownBase<DateTime?>, so the binding is looked up there.
                        cb.GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<DateTime?>.ValueProperty).UpdateSource();
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Only StackPanels that are direct children of gridMain are visited; bound controls placed
        /// anywhere else in the grid are not pushed here.
        /// </summary>
        private void ForceValidate()
        {
            // Set before the bindings are pushed, so any error queries raised during the updates
            // already see real messages.
            this.DataFields.UseImmidiateValidation = true;
            foreach (FrameworkElement tempGrid in this.gridMain.Children)
            {
                if (tempGrid is StackPanel)
                {
                    ForceValidateElements(tempGrid as StackPanel);
                }
            }
        }
        #endregion
    }
}
