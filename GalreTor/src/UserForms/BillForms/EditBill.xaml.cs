/*
 * Hosts the bill edit control in a window. The constructor hands the control the bill and user,
 * and when the control reports a finished edit, the window stores a success message and flag and
 * closes itself.
 */
#region

using System.Windows;
using DaltaNia.Data;
using GalreTor.UserControls.BillControls;

#endregion

namespace GalreTor.UserForms.BillForms
{
    /// <summary>
    ///     Логика взаимодействия для EditBill.xaml
    /// </summary>
    public partial class EditBill : Window
    {
        #region Constructors and Destructors

        public EditBill(Bill currentBill, User currentUser)
        {
            InitializeComponent();

            CurrentUser = currentUser;
            CurrentBill = currentBill;
            Title = Title + " №" + CurrentBill.IDPub;

            billEditCtrl.Init(CurrentBill, CurrentUser);
            // The handler is attached after Init, so it reacts only to edits raised once setup is
            // done.
            billEditCtrl.OnBillEdit += billEditCtrl_OnBillEdit;
        }

        #endregion

        #region Fields

        protected User CurrentUser;

        public Bill CurrentBill;

        public string ExecuteMessage;

        public bool IsBillEdit;

        #endregion

        #region Methods

        /// <summary>
        /// IsBillEdit stays false unless this handler runs, so a window closed any other way
        /// reports no edit.
        /// </summary>
        protected void billEditCtrl_OnBillEdit(object sender, BillEditEventArgs e)
        {
            ExecuteMessage = "Накладная № " + e.IDPub + " успешно изменена";
            IsBillEdit = true;
            Close();
        }

        #endregion
    }
}
