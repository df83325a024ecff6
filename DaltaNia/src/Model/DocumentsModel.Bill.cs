/*
 * Builds bill documents by filling a spreadsheet template with values from a Bill and returning
 * the result as a Documents object. Each method loads the template for the given articul and hands
 * its bytes to an ExcelWriterManager. It then registers the barcode and the sender, receiver,
 * cargo, payment and extra-service values under string keys, calls Parse for the finished bytes
 * and wraps them with the template's file type and description. CreateBillDouble repeats every
 * value of CreateBill under a second set of keys ending in _D and adds a second barcode. Both
 * methods load the sender's contragent and the bill's extra services from their models on every
 * call.
 */
using DaltaNia.Data;

using System;
using System.Web;

using DocumentFormat.OpenXml.Spreadsheet;
using DaltaNia.ExcelWriterClasses;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Produces a single-copy bill: the articul picks the template, and bObj.ID, scope and
        /// articul are passed through unchanged to the Documents constructor.
        /// </summary>
        private static Documents CreateBill(Bill bObj, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            // The template supplies both the source spreadsheet bytes and the FileType and
            // Description reused for the result at the end of the method.
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
            // Every value below goes into this one manager, and Parse at the end turns the
            // collected keys and values into the output bytes.
            ExcelWriterManager efTableManager = new ExcelWriterManager(template.FileData);

            //addBarCodes
            efTableManager.AddBarCode("BillNumber_BarCode", new TemplateBarCode(bObj.IDPub, 190, 40, 4500000, 700000));

            //накладная
            efTableManager.AddCell("BillNumber", new TemplateCell(bObj.IDPub));

            // The sender block takes its address, company, contact name and phone from the related
            // request, while the sender's country, region and city come from the bill itself.
            var request = bObj.Request;
            //отправитель 
            string ContractNumber = string.Empty;
            // With no client on the request, the contract cell still gets a value, an empty
            // string, so the key is always filled.
            if (request.ClientID.HasValue)
            {
                // The client's contract number comes from ContragentModel, one lookup per
                // generated document.
                Contragent ctrn = ContragentModel.GetById(request.ClientID.Value, true);
                ContractNumber = ctrn.ContractNumber;
            }
            efTableManager.AddCell("S№", new TemplateCell(ContractNumber));

            efTableManager.AddCell("SCountry", new TemplateCell(bObj.CountryFromName));
            efTableManager.AddCell("SRegion", new TemplateCell(bObj.RegionFromName));
            efTableManager.AddCell("SCity", new TemplateCell(bObj.CityFromName));
            efTableManager.AddCell("SAddress", new TemplateCell(request.ContactAddress));
            efTableManager.AddCell("SCompanyName", new TemplateCell(request.SenderName));
            efTableManager.AddCell("SLFP", new TemplateCell(request.ContactName));
            efTableManager.AddCell("SPhone", new TemplateCell(request.ContactPhone));

            //получатель 

            string ReceiverContractNumber = string.Empty;

            // The receiver contract number is never assigned, so this cell is always written as an
            // empty string.
            efTableManager.AddCell("R№", new TemplateCell(ReceiverContractNumber));
            efTableManager.AddCell("RCountry", new TemplateCell(bObj.CountryToName));
            efTableManager.AddCell("RRegion", new TemplateCell(bObj.RegionToName));
            efTableManager.AddCell("RCity", new TemplateCell(bObj.CityToName));
            efTableManager.AddCell("RAddress", new TemplateCell(bObj.ContactAddress));
            efTableManager.AddCell("RCompanyName", new TemplateCell(bObj.ContactCompany));
            efTableManager.AddCell("RLFP", new TemplateCell(bObj.ContactName));
            efTableManager.AddCell("RPhone", new TemplateCell(bObj.ContactPhone));


            // Weight stays empty when the bill has no weight, so the number cell gets an empty
            // string instead of a formatted zero.
            string Weight = string.Empty;
            if (bObj.Weight.HasValue)
            {
                // Decimal ToString follows the current culture, so a comma separator is swapped
                // for a dot; for example 12,5 becomes "12.5" before it is written as a number.
                Weight = bObj.Weight.ToString().Replace(',', '.');
            }
            efTableManager.AddCell("Weight", new TemplateCell(Weight, CellValues.Number));
            // Unlike Weight, VolumeWeight is formatted with no HasValue check.
            efTableManager.AddCell("VolumeWeight", new TemplateCell(bObj.VolumeWeight.ToString().Replace(',', '.'), CellValues.Number));
            string DeclValue = string.Empty;

            // DeclaredValue follows the same pattern as Weight: empty when missing, otherwise the
            // culture text of the value with its decimal comma replaced below.
            if (bObj.DeclaredValue.HasValue)
                DeclValue = bObj.DeclaredValue.Value.ToString();

            efTableManager.AddCell("DeclaredValue", new TemplateCell(DeclValue.Replace(',', '.'), CellValues.Number));

            // Seat count is written as a number only when present; otherwise the cell gets an
            // empty string.
            string numberOfSeats = string.Empty;
            if (bObj.NumberOfSeats.HasValue)
            {
                numberOfSeats = bObj.NumberOfSeats.ToString();
            }
            efTableManager.AddCell("NumberOfSeats", new TemplateCell(numberOfSeats, CellValues.Number));
            efTableManager.AddCell("Description", new TemplateCell(bObj.Description));
            efTableManager.AddCell("Size", new TemplateCell(bObj.SizeStr));
            //Дата отправки
            efTableManager.AddCell("SendDate", new TemplateCell(bObj.AcceptToStoreDateShort));
            //Оплата
            efTableManager.AddCell("PayType", new TemplateCell(bObj.PayTypeName));
            efTableManager.AddCell("ClientName", new TemplateCell(bObj.ClientName));
            //проект
            efTableManager.AddCell("ProjectName", new TemplateCell(bObj.ProjectName));

            // The pay sum starts as the discounted price, if any, and is then cleared for
            // sender-paid bills.
            string paysumm = string.Empty;
            if (bObj.DiscountPrice.HasValue)
                paysumm = bObj.DiscountPrice.Value.ToString();
            // The articul is upper-cased first, so "PayBySender" and "PAYBYSENDER" both match; for
            // example a bill with DiscountPrice 1500 and that pay type still gets an empty PaySumm
            // cell.
            if (bObj.PayTypeID.HasValue && bObj.PayTypeArticul.ToUpper() == "PAYBYSENDER")
                paysumm = string.Empty;
            // PaySumm and CODSumm carry dot-separated text but, unlike Weight, are added without
            // CellValues.Number.
            efTableManager.AddCell("PaySumm", new TemplateCell(paysumm.Replace(',', '.')));
            string codSumm = string.Empty;
            if (bObj.CODSumm.HasValue)
            {
                codSumm = bObj.CODSumm.Value.ToString().Replace(',', '.');
            }
            efTableManager.AddCell("CODSumm", new TemplateCell(codSumm));


            efTableManager.AddCell("ServiceType", new TemplateCell(bObj.ServiceName));

            //дополнительные сервисы
            string exServiceTypes = string.Empty;
            // Extra services are read by bill ID, so this list comes from the model on each call
            // rather than from the bill object.
            var exServices = BillExServiceModel.GetByBillID(bObj.ID);
            foreach (var exService in exServices)
            {
                // Each service adds a leading space and a trailing comma; two services A and B
                // give " A, B," at this point.
                exServiceTypes += $" {exService.ExServiceArticulStrDisplay},";
            }
            // Only the trailing comma is cut, giving " A, B" with the leading space kept; the
            // length check keeps an empty list from calling Substring with a length of -1.
            if (exServiceTypes.Length > 0) exServiceTypes = exServiceTypes.Substring(0, exServiceTypes.Length - 1);
            efTableManager.AddCell("ExServiceType", new TemplateCell(exServiceTypes));

            efTableManager.AddCell("SpecialInstructions", new TemplateCell(bObj.SpecialInstructions));

            // Parse runs after all cells and barcodes are registered, and its bytes become the
            // document content.
            byte[] data = efTableManager.Parse();

            // The display name is the prefix word followed by the bill's public ID.
            string name = "Накладная " + bObj.IDPub;

            Documents doc = new Documents(articul, bObj.ID, scope, data, template.FileType, name, template.Description);

            return doc;
        }

        /// <summary>
        /// Produces the double bill: the same data as CreateBill is written twice, once under the
        /// plain keys and once under keys with the _D suffix, so both copies show the same values.
        /// </summary>
        private static Documents CreateBillDouble(Bill bObj, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager efTableManager = new ExcelWriterManager(template.FileData);

            //addBarCodes
            efTableManager.AddBarCode("BillNumber_BarCode", new TemplateBarCode(bObj.IDPub, 190, 40, 4500000, 700000));
            // The second barcode encodes the same IDPub and matches the first in every argument
            // except the last, which is 5800000 here and 700000 for the first.
            efTableManager.AddBarCode("BillNumber_BarCode_D", new TemplateBarCode(bObj.IDPub, 190, 40, 4500000, 5800000));

            efTableManager.AddCell("BillNumber", new TemplateCell(bObj.IDPub));
            // Each _D key receives exactly the value of its plain counterpart, so a change to one
            // copy's value must be mirrored in the other.
            efTableManager.AddCell("BillNumber_D", new TemplateCell(bObj.IDPub));

            var request = bObj.Request;
            //отправитель 
            string ContractNumber = string.Empty;
            if (request.ClientID.HasValue)
            {
                Contragent ctrn = ContragentModel.GetById(request.ClientID.Value, true);
                ContractNumber = ctrn.ContractNumber;
            }
            efTableManager.AddCell("S№", new TemplateCell(ContractNumber));
            efTableManager.AddCell("SCountry", new TemplateCell(bObj.CountryFromName));
            efTableManager.AddCell("SRegion", new TemplateCell(bObj.RegionFromName));
            efTableManager.AddCell("SCity", new TemplateCell(bObj.CityFromName));
            efTableManager.AddCell("SAddress", new TemplateCell(request.ContactAddress));
            efTableManager.AddCell("SCompanyName", new TemplateCell(request.SenderName));
            efTableManager.AddCell("SLFP", new TemplateCell(request.ContactName));
            efTableManager.AddCell("SPhone", new TemplateCell(request.ContactPhone));
            efTableManager.AddCell("S№_D", new TemplateCell(ContractNumber));
            efTableManager.AddCell("SCountry_D", new TemplateCell(bObj.CountryFromName));
            efTableManager.AddCell("SRegion_D", new TemplateCell(bObj.RegionFromName));
            efTableManager.AddCell("SCity_D", new TemplateCell(bObj.CityFromName));
            efTableManager.AddCell("SAddress_D", new TemplateCell(request.ContactAddress));
            efTableManager.AddCell("SCompanyName_D", new TemplateCell(request.SenderName));
            efTableManager.AddCell("SLFP_D", new TemplateCell(request.ContactName));
            // This key is spelled with a lower-case p, unlike the plain sender key above.
            efTableManager.AddCell("Sphone_D", new TemplateCell(request.ContactPhone));

            //получатель 
            string ReceiverContractNumber = string.Empty;
            // As in CreateBill, the receiver contract number is always empty for both copies.
            efTableManager.AddCell("R№", new TemplateCell(ReceiverContractNumber));
            efTableManager.AddCell("RCountry", new TemplateCell(bObj.CountryToName));
            efTableManager.AddCell("RRegion", new TemplateCell(bObj.RegionToName));
            efTableManager.AddCell("RCity", new TemplateCell(bObj.CityToName));
            efTableManager.AddCell("RAddress", new TemplateCell(bObj.ContactAddress));
            efTableManager.AddCell("RCompanyName", new TemplateCell(bObj.ContactCompany));
            efTableManager.AddCell("RLFP", new TemplateCell(bObj.ContactName));
            efTableManager.AddCell("RPhone", new TemplateCell(bObj.ContactPhone));
            efTableManager.AddCell("R№_D", new TemplateCell(ReceiverContractNumber));
            efTableManager.AddCell("RCountry_D", new TemplateCell(bObj.CountryToName));
            efTableManager.AddCell("RRegion_D", new TemplateCell(bObj.RegionToName));
            efTableManager.AddCell("RCity_D", new TemplateCell(bObj.CityToName));
            efTableManager.AddCell("RAddress_D", new TemplateCell(bObj.ContactAddress));
            efTableManager.AddCell("RCompanyName_D", new TemplateCell(bObj.ContactCompany));
            efTableManager.AddCell("RLFP_D", new TemplateCell(bObj.ContactName));
            efTableManager.AddCell("RPhone_D", new TemplateCell(bObj.ContactPhone));


            // Weight is formatted once and reused for both copies, so both get the same
            // dot-separated text or the same empty string.
            string Weight = string.Empty;
            if (bObj.Weight.HasValue)
            {
                Weight = bObj.Weight.ToString().Replace(',', '.');
            }
            efTableManager.AddCell("Weight", new TemplateCell(Weight, CellValues.Number));
            efTableManager.AddCell("VolumeWeight", new TemplateCell(bObj.VolumeWeight.ToString().Replace(',', '.'), CellValues.Number));
            efTableManager.AddCell("Weight_D", new TemplateCell(Weight, CellValues.Number));
            efTableManager.AddCell("VolumeWeight_D", new TemplateCell(bObj.VolumeWeight.ToString().Replace(',', '.'), CellValues.Number));
            string DeclValue = string.Empty;
            // The declared value is formatted once and written to both copies with the comma
            // replaced.
            if (bObj.DeclaredValue.HasValue)
                DeclValue = bObj.DeclaredValue.Value.ToString();

            efTableManager.AddCell("DeclaredValue", new TemplateCell(DeclValue.Replace(',', '.'), CellValues.Number));
            efTableManager.AddCell("DeclaredValue_D", new TemplateCell(DeclValue.Replace(',', '.'), CellValues.Number));

            // The seat count string is shared by both number cells, empty when the bill has none.
            string numberOfSeats = string.Empty;
            if (bObj.NumberOfSeats.HasValue)
            {
                numberOfSeats = bObj.NumberOfSeats.ToString();
            }
            efTableManager.AddCell("NumberOfSeats", new TemplateCell(numberOfSeats, CellValues.Number));
            efTableManager.AddCell("NumberOfSeats_D", new TemplateCell(numberOfSeats, CellValues.Number));

            efTableManager.AddCell("Description", new TemplateCell(bObj.Description));
            efTableManager.AddCell("Size", new TemplateCell(bObj.SizeStr));
            efTableManager.AddCell("Description_D", new TemplateCell(bObj.Description));
            efTableManager.AddCell("Size_D", new TemplateCell(bObj.SizeStr));

            //Дата отправки
            efTableManager.AddCell("SendDate", new TemplateCell(bObj.AcceptToStoreDateShort));
            efTableManager.AddCell("SendDate_D", new TemplateCell(bObj.AcceptToStoreDateShort));
            //Оплата
            efTableManager.AddCell("PayType", new TemplateCell(bObj.PayTypeName));
            efTableManager.AddCell("ClientName", new TemplateCell(bObj.ClientName));

            //проект
            efTableManager.AddCell("ProjectName", new TemplateCell(bObj.ProjectName));
            // The second copy's payment, client and project cells are grouped here, after the
            // first copy's.
            efTableManager.AddCell("PayType_D", new TemplateCell(bObj.PayTypeName));
            efTableManager.AddCell("ClientName_D", new TemplateCell(bObj.ClientName));
            efTableManager.AddCell("ProjectName_D", new TemplateCell(bObj.ProjectName));


            // The pay sum rule matches CreateBill: the discounted price, cleared when the pay type
            // articul upper-cases to PAYBYSENDER, and the same text goes to both copies.
            string paysumm = string.Empty;
            if (bObj.DiscountPrice.HasValue)
                paysumm = bObj.DiscountPrice.Value.ToString();
            if (bObj.PayTypeID.HasValue && bObj.PayTypeArticul.ToUpper() == "PAYBYSENDER") paysumm = string.Empty;
            efTableManager.AddCell("PaySumm", new TemplateCell(paysumm.Replace(',', '.')));
            efTableManager.AddCell("PaySumm_D", new TemplateCell(paysumm.Replace(',', '.')));
            // The COD sum is empty when missing, otherwise formatted with a dot, and written to
            // both copies.
            string codSumm = string.Empty;
            if (bObj.CODSumm.HasValue)
            {
                codSumm = bObj.CODSumm.Value.ToString().Replace(',', '.');
            }
            efTableManager.AddCell("CODSumm", new TemplateCell(codSumm));
            efTableManager.AddCell("CODSumm_D", new TemplateCell(codSumm));


            efTableManager.AddCell("ServiceType", new TemplateCell(bObj.ServiceName));
            efTableManager.AddCell("ServiceType_D", new TemplateCell(bObj.ServiceName));

            //дополнительные сервисы
            string exServiceTypes = string.Empty;
            // The extra services are joined as in CreateBill, trailing comma removed and leading
            // space kept, and the one string fills both ExServiceType cells.
            var exServices = BillExServiceModel.GetByBillID(bObj.ID);
            foreach (var exService in exServices)
            {
                exServiceTypes += $" {exService.ExServiceArticulStrDisplay},";
            }
            if (exServiceTypes.Length > 0) exServiceTypes = exServiceTypes.Substring(0, exServiceTypes.Length - 1);
            efTableManager.AddCell("ExServiceType", new TemplateCell(exServiceTypes));
            efTableManager.AddCell("ExServiceType_D", new TemplateCell(exServiceTypes));

            efTableManager.AddCell("SpecialInstructions", new TemplateCell(bObj.SpecialInstructions));
            efTableManager.AddCell("SpecialInstructions_D", new TemplateCell(bObj.SpecialInstructions));

            // Parse is called once, after both copies' values are in place, so one file holds both
            // copies.
            byte[] data = efTableManager.Parse();

            // The inserted word in the name sets the double bill apart from the single bill with
            // the same IDPub.
            string name = "Накладная дв " + bObj.IDPub;

            // The Documents object takes the same arguments as in CreateBill, so only the
            // template, name and content bytes set the two outputs apart.
            Documents doc = new Documents(articul, bObj.ID, scope, data, template.FileType, name, template.Description);

            return doc;
        }
    }
}
