/*
 * Fills a read-only summary panel with the details of one consolidation. The parameterless
 * constructor only loads the XAML layout, and Init must be called afterwards to fill the text
 * blocks. Most fields are copied straight from the passed object. Special markings come from
 * ConsolidationSpecialMarkingManager, and the storekeeper's name comes from UsersModel. Carrier
 * details are written only when the consolidation has a carrier.
 */
using System.Windows;
using System.Windows.Controls;
using DaltaNia.Data;
using DaltaNia.Manager;

namespace GalreTor.UserControls.ConsolidationControls
{
    /// <summary>
    /// Interaction logic for ConsolidationDetailsShort.xaml
    /// </summary>
    public partial class ConsolidationDetailsShort : UserControl
    {
        public ConsolidationDetailsShort()
        {
            InitializeComponent();


        }
        public void Init(Consolidation cObj)
        {

            this.textBlockID.Text = cObj.ID.ToString();
            this.textBlockSealNumber.Text = cObj.SealNumber;
            this.textBlockAgentName.Text = cObj.AgentName;
            this.textBlockFrom.Text = cObj.PlaceFromName;
            this.textBlockTo.Text = cObj.PlaceToName;
            this.textBlockWeight.Text = cObj.Weight.ToString();
            this.textBlockSize.Text = cObj.LWHString;
            this.textBlockNumberOfSeats.Text = cObj.NumberOfSeats.ToString();
            this.textBlockStatusName.Text = cObj.StatusName;

            // Short date and short time are joined with a space, and both follow the current
            // culture's formats.
            this.textBlockCreateDate.Text = cObj.CreateDate.ToShortDateString() + " " + cObj.CreateDate.ToShortTimeString();
            string specialMarkingStr = string.Empty;
            // Each marking name is appended with a trailing ", ", so "A" and "B" give "A, B, ".
            foreach (var item in ConsolidationSpecialMarkingManager.GetByConsolidationID(cObj.ID))
            {
                specialMarkingStr += item.Name + ", ";
            }
            // Cuts the final two characters, so "A, B, " becomes "A, B". With no markings the
            // string stays empty, and the guard keeps Substring from being called with a negative
            // length.
            if (specialMarkingStr.Length > 0)
            {
                specialMarkingStr = specialMarkingStr.Substring(0, specialMarkingStr.Length - 2);
            }
            this.textBlockSpecialMarking.Text = specialMarkingStr;
            // This is the fallback shown when the user is missing or the lookup throws.
            string authorName = "Пользователь не найден";
            try
            {
                User u = DaltaNia.Model.UsersModel.GetByUserID(cObj.StorekeeperID);
                if (u != null)
                {
                    authorName = u.DisplayName;
                }
            }
            catch { }
            this.textBlockAuthorName.Text = authorName;
            this.textBlockDescription.Text = cObj.Description;
            // Without a carrier, the carrier and send-date blocks are left untouched.
            if (cObj.CarrierID != null)
            {
                this.textBlockCarrierName.Text = cObj.CarrierName;
                this.textBlockCarrierDeliveryType.Text = cObj.RouteTypeName;
                this.textBlockCarrierPrice.Text = cObj.Price.Value.ToString();
                this.textBlockDeliveryTimeMin.Text = cObj.DeliveryTimeMin.Value.ToString();
                this.textBlockDeliveryTimeMax.Text = cObj.DeliveryTimeMax.Value.ToString();
                this.textBlockCarrierBillID.Text = cObj.CarrierBillID;
                this.textBlockSendDate.Text = cObj.TransitDateTimeDisplayFull;
            }

            this.textBlockTraceType.Text = cObj.TraceName;
            this.textBlockTraceDate.Text = cObj.TraceDateStr;
            this.textBlockTraceDescription.Text = cObj.TraceDescription;

        }
    }
}
