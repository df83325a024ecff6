/*
 * Builds spreadsheet documents by filling named places in an Excel template stored with a
 * DocumentTemplates record. Each builder loads the template for the given articul and hands its
 * bytes to an ExcelWriterManager. It then queues single values with AddCell and table rows with
 * AddRow, and only afterwards calls Parse to get the finished file bytes, which it wraps in a
 * Documents object. The consolidation manifest reads the consolidation's bills from the data layer
 * and adds totals, while the bill-import sheet writes a chosen number of identical pre-filled rows
 * for a request. Both read their inputs from a string-keyed dictionary and cast each entry, so a
 * missing key or a wrong type fails at runtime.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using DaltaNia.Data;
using Consolidation = DaltaNia.Data.Consolidation;
using DaltaNia.ExcelWriterClasses;
using DaltaNia.Manager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Needs objDict to hold "Consolidation" and "SenderName". The "as" cast gives null for a
        /// wrong type, and the first use of c then throws, while a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        private static Documents CreateConsolidationManifest(Dictionary<string, object> objDict, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            //Консолидация
            Consolidation c = objDict["Consolidation"] as Consolidation;

            //Документ с шаблоном
            DocumentTemplates documentTemplate = DocumentTemplatesModel.GetByArticul(articul);
            // Cells and rows added below are only collected here; nothing reaches the file bytes
            // until Parse is called at the end.
            ExcelWriterManager ewm = new ExcelWriterManager(documentTemplate.FileData);

            //Добавление штрихкода
            ewm.AddBarCode("BarCode", new TemplateBarCode(c.ID.ToString("D6"), 120, 70, 6900000, 50000));

            //Подготовка данных
            string consStringNumber = c.CreateDate.ToShortDateString();
            // A null sender name is passed into the cell unchanged.
            string senderName = objDict["SenderName"] as string;

            // The barcode above uses the six-digit padded ID (42 becomes "000042"), while this
            // cell holds the plain ID typed as a number.
            ewm.AddCell("ConsNumber", new TemplateCell(c.ID.ToString(), CellValues.Number));
            ewm.AddCell("CreateDate", new TemplateCell(consStringNumber, null));
            ewm.AddCell("SenderName", new TemplateCell(senderName, null));
            ewm.AddCell("ReciverName", new TemplateCell(c.AgentName, null));
            ewm.AddCell("RouteType", new TemplateCell(c.RouteTypeName, null));
            ewm.AddCell("CarrierName", new TemplateCell(c.CarrierName, null));
            ewm.AddCell("CarrierBillNumber", new TemplateCell(c.CarrierBillID.ToString(), null));
            ewm.AddCell("SealNumber", new TemplateCell(c.SealNumber, null));
            // ToString follows the current culture, so 12.5 may come out as "12,5". Swapping the
            // comma for a dot gives "12.5", which the Number-typed cell can hold, and the same
            // swap is used for every decimal below.
            ewm.AddCell("Weight", new TemplateCell(c.Weight.ToString().Replace(',', '.'), CellValues.Number));
            ewm.AddCell("Dimensions", new TemplateCell(c.LWHString, null));
            ewm.AddCell("NumberOfSeats", new TemplateCell(c.NumberOfSeats.ToString(), CellValues.Number));
            ewm.AddCell("Description", new TemplateCell(c.Description, null));

            //Составление таблицы с заявками
            int i = 1;
            // These totals are summed from the bills' own values, separately from the
            // consolidation's Weight and NumberOfSeats written above, so the two can differ.
            int totalNumberOfSeats= 0;
            double totalWeight = 0;
            // Writes one table row per bill linked to the consolidation, in the order the manager
            // returns them, with i numbering the rows from 1 in column B.
            foreach (BillInConsolidation bic in Manager.BillInConsolidationManager.GetByConsolidationID(c.ID))
            {
                Bill b = bic.Bill;
                Request r = b.Request;
                List<TemplateCell> cells = new List<TemplateCell>();
                cells.Add(new TemplateCell(i.ToString(), CellValues.Number, "B"));
                cells.Add(new TemplateCell(b.IDPub, null, "C"));
                cells.Add(new TemplateCell(r.SenderName,null, "D"));

                // A bill without a seat count is shown as 0 and adds nothing to the total.
                string numberOfSeats = "0";
                if(b.NumberOfSeats.HasValue)
                {
                    numberOfSeats = b.NumberOfSeats.Value.ToString();
                    totalNumberOfSeats += b.NumberOfSeats.Value;
                }
                cells.Add(new TemplateCell(numberOfSeats, CellValues.Number, "E"));

                // A bill without a weight is shown as 0 and adds nothing to the total weight.
                string weight = "0";
                if(b.Weight.HasValue)
                {
                    weight = b.Weight.Value.ToString().Replace(',', '.');
                    totalWeight += b.Weight.Value;
                }
                cells.Add(new TemplateCell(weight, CellValues.Number, "F"));
                // VolumeWeight is written without a HasValue check and is not added to any total.
                string vWeight = b.VolumeWeight.ToString().Replace(',', '.');
                cells.Add(new TemplateCell(vWeight, CellValues.Number, "G"));
                cells.Add(new TemplateCell(r.IsHighPriorityStr, null, "H"));
                cells.Add(new TemplateCell(b.ContactCompany, null, "I"));
                cells.Add(new TemplateCell(b.ContactName, null, "J"));
                cells.Add(new TemplateCell(b.PlaceToNameShort, null, "K"));
                cells.Add(new TemplateCell(b.ContactAddress, null, "L"));
                cells.Add(new TemplateCell(b.ContactPhone, null, "M"));

                string deliverySumm = "0";
                // The delivery sum appears only when the pay type articul, upper-cased, equals
                // "PAYBYRECIVER" and a discount price exists; every other bill shows 0.
                if(b.PayTypeArticul != null && b.PayTypeArticul.ToUpper() == "PAYBYRECIVER")
                {
                    if(b.DiscountPrice.HasValue)
                    {
                        deliverySumm = b.DiscountPrice.Value.ToString().Replace(",",".");
                    }
                }
                cells.Add(new TemplateCell(deliverySumm, CellValues.Number, "N"));
                string codSumm = "0";
                if(b.CODSumm.HasValue)
                {
                    codSumm = b.CODSumm.Value.ToString().Replace(',', '.');
                }
                cells.Add(new TemplateCell(codSumm, CellValues.Number, "O"));
                cells.Add(new TemplateCell(b.Description, null, "P"));

                string exServices = string.Empty;
                // Runs a separate query for each bill to fetch its extra services.
                foreach(BillExService bes in BillExServiceModel.GetByBillID(b.ID))
                {
                    exServices += bes.ExServiceArticulStrDisplay + ",";
                }
                // Drops the trailing comma left by the loop, so services "A" and "B" give "A,B,"
                // and then "A,B". With no services the string stays empty.
                if (exServices.Length > 0) exServices = exServices.Substring(0, exServices.Length - 1);
                cells.Add(new TemplateCell(exServices, null, "Q"));
                cells.Add(new TemplateCell(b.SpecialInstructions, null, "R"));


                // This table's rows pass false for the second TemplateRow argument, while the
                // import sheet passes true.
                TemplateRow row = new TemplateRow(cells, false);
                ewm.AddRow("BillTable", row);
                i++;

            }

            // The totals are written after the loop because they are complete only once every bill
            // has been visited.
            ewm.AddCell("TotalNumberOfSeats", new TemplateCell(totalNumberOfSeats.ToString(), CellValues.Number));
            ewm.AddCell("TotalWeight", new TemplateCell(totalWeight.ToString().Replace(',', '.'), CellValues.Number));

            //Парсинг
            byte[] fileData = ewm.Parse();

            string docName = "Манифест консолидации " + c.ID;

            // The document is linked to the consolidation through its ID, unlike the import sheet,
            // which passes 0.
            Documents doc = new Documents(articul, c.ID, scope, fileData, documentTemplate.FileType, docName, documentTemplate.Description);

            return doc;
        }
    
        /// <summary>
        /// Needs every key read below to be present. BillNumber must be a non-null int, and the
        /// nullable casts accept null or a boxed value of the matching type.
        /// </summary>
        private static Documents CreateAddBillFromFile(Dictionary<string, object> dict, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            //Запрос на обработку файла
            Request r = (Request)dict["Request"];

            //Количество заявок
            int billsNumber = (int)dict["BillNumber"];

            //Вид услуги
            int? serviceID = (int?)dict["ServiceID"];
            // Each "Name" entry is written to the sheet only when its matching ID entry has a
            // value; otherwise its column is left empty.
            string service = (string)dict["ServiceName"];

            //Куда
            int? to = (int?)dict["ToID"];
            RegionsBindingScope toScope = (RegionsBindingScope)dict["ToScope"];

            //Доп услуги
            List<ExServiceArticul> exServices = (List<ExServiceArticul>)dict["ExServices"];

            //Мест в одной заявке
            int? numberOfSeats = (int?)dict["NumberOfSeats"];

            //Сумма подлежащая к оплате
            double? CODSumm = null;
            if(dict["CODSumm"] != null)
            {
                CODSumm = Convert.ToDouble(dict["CODSumm"]); 
            }

            //Вид оплаты
            int? payTypeID = (int?)dict["PayTypeID"];
            string payType = (string)dict["PayTypeName"];

            //Вид печати накладной
            int? cargoType = (int?)dict["CargoTypeID"];
            string cargo = (string)dict["CargoTypeName"];

            //Безналичный
            bool? isCache = (bool?)dict["IsCache"];
            string isCacheStr = (string)dict["IsCacheName"];

            //Документ с шаблоном
            DocumentTemplates documentTemplate = DocumentTemplatesModel.GetByArticul(articul);
            // As in the manifest, nothing is written until Parse is called after all cells and
            // rows are queued.
            ExcelWriterManager ewm = new ExcelWriterManager(documentTemplate.FileData);

            //Подготовка данных
            ewm.AddCell("RequestNumber", new TemplateCell(r.ID.ToString("D6"), null));
            // Date and time follow the current culture's short formats.
            ewm.AddCell("CreateDate", new TemplateCell(r.CreateDate.ToShortDateString() + " " + r.CreateDate.ToShortTimeString(), null));
            ewm.AddCell("ClientName", new TemplateCell(r.ClientName, null));
            ewm.AddCell("SenderName", new TemplateCell(r.SenderName, null));
            ewm.AddCell("From", new TemplateCell(r.FromName, null));
            ewm.AddCell("FromAddress", new TemplateCell(r.ContactAddress, null));
            ewm.AddCell("Description", new TemplateCell(r.Description, null));

            string countryName = string.Empty;
            string regionName = string.Empty;
            string cityName = string.Empty;
            // The destination names are resolved once and reused in every row. Each scope fills
            // its own level and walks up to the levels above it, so a City ID fills columns C, D
            // and E, while a Country ID fills only C. Without a ToID, or with any other scope
            // value, all three stay empty.
            if (to.HasValue)
            {
                switch (toScope)
                {
                    case RegionsBindingScope.Country:
                        Country c = CountryManager.GetById(to.Value, true);
                        countryName = c.Name;

                        break;

                    case RegionsBindingScope.Region:
                        Region reg = RegionManager.GetById(to.Value, true);
                        c = reg.Country;

                        regionName = reg.Name;
                        countryName = c.Name;
                        break;

                    case RegionsBindingScope.City:
                        City city = CityManager.GetById(to.Value, true);
                        reg = city.Region;
                        c = reg.Country;

                        cityName = city.Name;
                        regionName = reg.Name;
                        countryName = c.Name;
                        break;
                }
            }

            // Adds billsNumber identical rows; zero or a negative count adds none, leaving only
            // the header cells.
            for (int i = 0; i < billsNumber; i++)
            { 
                //Заполнение таблицы
                List<TemplateCell> cells = new List<TemplateCell>();
                // Every column from A to AC gets a cell, with empty strings for the fields the
                // user fills in, so each row has the full column layout the template expects.
                cells.Add(new TemplateCell(string.Empty, null, "A"));
                if (serviceID.HasValue)
                {
                    cells.Add(new TemplateCell(service, null, "B"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "B"));
                }
                cells.Add(new TemplateCell(countryName, null, "C"));
                cells.Add(new TemplateCell(regionName, null, "D"));
                cells.Add(new TemplateCell(cityName, null, "E"));
                cells.Add(new TemplateCell(string.Empty, null, "F"));
                cells.Add(new TemplateCell(string.Empty, null, "G"));
                cells.Add(new TemplateCell(string.Empty, null, "H"));
                cells.Add(new TemplateCell(string.Empty, null, "I"));
                cells.Add(new TemplateCell(string.Empty, null, "J"));
                if (numberOfSeats.HasValue)
                {
                    // ToString on the nullable yields just the number's digits, written here as
                    // text rather than as a Number cell.
                    cells.Add(new TemplateCell(numberOfSeats.ToString(), null, "K"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "K"));
                }
                cells.Add(new TemplateCell(string.Empty, null, "L"));
                // Cargo type, pay type and cash option in columns M, R and S each follow the same
                // rule: the name is shown only when the matching ID or flag is present.
                if (cargoType.HasValue)
                {
                    cells.Add(new TemplateCell(cargo, null, "M"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "M"));
                }
                cells.Add(new TemplateCell(string.Empty, null, "N"));
                cells.Add(new TemplateCell(string.Empty, null, "O"));
                cells.Add(new TemplateCell(string.Empty, null, "P"));
                cells.Add(new TemplateCell(string.Empty, null, "Q"));
                if (payTypeID.HasValue)
                {
                    cells.Add(new TemplateCell(payType, null, "R"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "R"));
                }
                if (isCache.HasValue)
                {
                    cells.Add(new TemplateCell(isCacheStr, null, "S"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "S"));
                }
                cells.Add(new TemplateCell(string.Empty, null, "T"));
                // Each option column gets "Да" if the option occurs at least once in the list;
                // duplicates change nothing, and an empty list leaves U to AC blank.
                if (exServices.Where(p => p == ExServiceArticul.Pallet).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "U"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "U"));
                }
                if (exServices.Where(p => p == ExServiceArticul.Sort).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "V"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "V"));
                }
                if (exServices.Where(p => p == ExServiceArticul.Pack).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "W"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "W"));
                }
                if (exServices.Where(p => p == ExServiceArticul.ReturnDocuments).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "X"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "X"));
                }
                if (exServices.Where(p => p == ExServiceArticul.EmptyTravel).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "Y"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "Y"));
                }
                if (exServices.Where(p => p == ExServiceArticul.COD).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "Z"));
                    // If COD is in the list but the dictionary's CODSumm was null, .Value throws
                    // InvalidOperationException. The format keeps two decimals in the current
                    // culture, so 1500 becomes "1500.00" where the separator is a dot, and it is
                    // written as text.
                    cells.Add(new TemplateCell(CODSumm.Value.ToString("0.00"), null, "AA"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "Z"));
                    cells.Add(new TemplateCell(string.Empty, null, "AA"));
                }
                if (exServices.Where(p => p == ExServiceArticul.Insurance).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "AB"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "AB"));
                }
                if (exServices.Where(p => p == ExServiceArticul.TakeOutOfPack).Count() > 0)
                {
                    cells.Add(new TemplateCell("Да", null, "AC"));
                }
                else
                {
                    cells.Add(new TemplateCell(string.Empty, null, "AC"));
                }
                // Import rows pass true for the second TemplateRow argument, unlike the manifest's
                // false.
                TemplateRow row = new TemplateRow(cells, true);
                ewm.AddRow("Table", row);
            }

            //Парсинг
            byte[] fileData = ewm.Parse();

            // The name joins the template's display text with the unpadded request ID, while the
            // sheet's RequestNumber cell uses the six-digit form.
            string docName = documentTemplate.ArticulDisplay + ". Запрос №" + r.ID.ToString();

            // Passes 0 as the linked ID, so the document is not tied to the request's ID the way
            // the manifest is tied to its consolidation.
            Documents doc = new Documents(articul, 0, scope, fileData, documentTemplate.FileType, docName, documentTemplate.Description);

            return doc;
        }
    }
}
