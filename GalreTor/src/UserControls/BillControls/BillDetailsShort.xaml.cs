/*
 * Shows the details of one bill in a WPF user control. Init copies the bill's values into the
 * named text blocks, turning null numbers into 0, showing dimensions only when all three are set,
 * and listing the bill's extra services, fetched by its ID, as a comma-joined string.
 */
using DaltaNia.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GalreTor.UserControls.BillControls
{
    public partial class BillDetailsShort : UserControl
    {
        public BillDetailsShort()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Each call overwrites every text block, so calling it again with another bill replaces
        /// all fields; bObj is used without a null check.
        /// </summary>
        public void Init(DaltaNia.Data.Bill bObj)
        {
            this.textBlockSLA.Text = bObj.SLAStr;
            this.textBlockTraceDescription.Text = bObj.TraceDescription;
            this.textBlockTraceDate.Text = bObj.TraceDateStr;
            this.textBlockTraceType.Text = bObj.TraceName;
            this.textBlockDeliveryTime.Text = bObj.DeliveryTimeStr;
            // GetValueOrDefault turns a missing value into 0, so a null amount and a real zero
            // both display as "0".
            this.textBlockCODSumm.Text = (bObj.CODSumm).GetValueOrDefault().ToString();
            this.textBlockDiscountPrice.Text = (bObj.DiscountPrice).GetValueOrDefault().ToString();
            this.textBlockIsCache.Text = bObj.IsCacheDisplay;
            this.textBlockPayType.Text = bObj.PayTypeName;
            this.textBlockVolumeWeight.Text = bObj.VolumeWeight.ToString();
            this.textBlockSpecialInstructions.Text = bObj.SpecialInstructions;
            if ((bObj.Width != null) && (bObj.Height != null) && (bObj.Length != null))
            {
                // Each value is formatted with two decimals using the current culture, for example
                // 1.5 becomes "1.50". The label order follows the code: Length comes first, then
                // Width, then Height.
                this.textBlockDimentions.Text = "д:" + bObj.Length.Value.ToString("N2") + " ш:" + bObj.Width.Value.ToString("N2") + " в:" + bObj.Height.Value.ToString("N2");
            }
            else
            {
                // Cleared explicitly so dimensions from an earlier Init call do not remain when
                // one of the three is missing.
                this.textBlockDimentions.Text = string.Empty;
            }
            this.textBlockWeight.Text = (bObj.Weight).GetValueOrDefault().ToString();
            this.textBlockDeclaredValue.Text = (bObj.DeclaredValue).GetValueOrDefault().ToString();
            this.textBlockNumberOfSeats.Text = (bObj.NumberOfSeats).GetValueOrDefault().ToString();
            this.textBlockDescription.Text = bObj.Description;
            this.textBlockStatusName.Text = bObj.StatusName;
            this.textBlockCargoType.Text = bObj.CargoTypeName;

            var extRes = string.Empty;
            foreach (var item in DaltaNia.Model.BillExServiceModel.GetByBillID(bObj.ID))
            {
                // Each item adds its text followed by a comma, for example items A and B give
                // "A,B,".
                extRes += item.ExServiceArticulStr + ",";
            }
            // Drops the trailing comma, turning "A,B," into "A,B"; the length check skips this
            // when there are no items, where Substring(0, -1) would throw.
            if (extRes.Length > 0)
                extRes = extRes.Substring(0, extRes.Length - 1);
            this.textBlockExServices.Text = extRes;

            this.textBlockServiceName.Text = bObj.ServiceName;
            this.textBlockContactEMail.Text = bObj.ContactEMail;
            this.textBlockContactPhone.Text = bObj.ContactPhone;
            this.textBlockContactAddress.Text = bObj.ContactAddress;
            this.textBlockContactPerson.Text = bObj.ContactName;
            this.textBlockCompanyName.Text = bObj.ContactCompany;
            this.textBlockToName.Text = bObj.PlaceToNameShort;
            this.textBlockAcceptToStoreDate.Text = bObj.AcceptToStoreDateShort;
            // Date and time use the current culture's short formats, joined by one space.
            this.textBlockCreateDate.Text = bObj.CreateDate.ToShortDateString() + " " + bObj.CreateDate.ToShortTimeString();
            this.textBlockProjectName.Text = bObj.ProjectName;
            this.textBlockIDPub.Text = bObj.IDPub;
        }
    }
}
