using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using DaltaNia.Model;

namespace GalreTor.UserControls.CourierTasksControls
{
    /// <summary>
    /// Interaction logic for CourierTaskDetailsShort.xaml
    /// </summary>
    public partial class CourierTaskDetailsShort : UserControl
    {
        public CourierTaskDetailsShort()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the latest courier task (highest ID) of the request.
        /// </summary>
        public void Init(Request rObj, CourierTaskObjectScope scope)
        {
            Init(CourierTaskModel.GetByObjectID(rObj.ID, scope).OrderBy(p => p.ID).LastOrDefault());
        }

        /// <summary>
        /// Shows the latest courier task (highest ID) of the bill.
        /// </summary>
        public void Init(Bill bObj, CourierTaskObjectScope scope)
        {
            Init(CourierTaskModel.GetByObjectID(bObj.ID, scope).OrderBy(p => p.ID).LastOrDefault());
        }

        /// <summary>
        /// Fills the text blocks from the task; a null task shows only "Задача курьеру не назначена".
        /// </summary>
        public void Init(CourierTask ctObj)
        {
            textBlockNoTask.Visibility = ctObj == null ? Visibility.Visible : Visibility.Collapsed;
            stackPanelTask.Visibility = ctObj == null ? Visibility.Collapsed : Visibility.Visible;
            if (ctObj == null)
                return;

            textBlockID.Text = "Задача курьеру № " + ctObj.ID;
            textBlockIsDelivery.Text = ctObj.IsDelivery ? "На доставку" : "На забор";
            textBlockStatus.Text = ctObj.StatusString;
            textBlockExecutionDate.Text = ctObj.ExecutionDateStr;
            textBlockCourier.Text = ctObj.CourierLFP;
            textBlockPlaceName.Text = ctObj.PlaceName;
            textBlockAddress.Text = ctObj.Address;
            textBlockContactName.Text = ctObj.ContactName;
            textBlockContactPhone.Text = ctObj.ContactPhone;
            textBlockComment.Text = ctObj.Comment;
        }
    }
}
