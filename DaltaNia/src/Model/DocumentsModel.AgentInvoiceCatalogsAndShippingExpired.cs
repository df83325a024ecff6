/*
 * Builds Excel documents from stored templates: an agent invoice, an address-book upload template,
 * a country/region/city catalog, a tariff calculator report and an overdue-shipments report. Each
 * builder loads a template by articul and wraps its bytes in an ExcelWriterManager. It then fills
 * named cells with AddCell and appends rows under the "Table" marker with AddRow. After every cell
 * and row is added it calls Parse, and wraps the resulting bytes in a Documents object with owner
 * 0, the given scope, and the template's file type and description. Input comes either from model
 * and manager lookups or from a loosely typed dictionary, whose keys and exact value types the
 * caller must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DaltaNia.Data;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {

        /// <summary>
        /// Builds the agent invoice: one sheet with a "Заявки" section and a "Накладные" section
        /// under the "Table" marker, followed by a single total covering both sections. The document
        /// carries the scope argument.
        /// </summary>
        private static Documents CreateAgentInvoice(AgentInvoice invoice, DocumentTemplatesArticul articul, DocumentTemplatesScope scope)
        {
            // Получаем шаблон
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
            // Создаем объект excel
            ExcelWriterClasses.ExcelWriterManager manager = new ExcelWriterClasses.ExcelWriterManager(template.FileData);
            // Добавляем поля
            ExcelWriterClasses.TemplateCell invoiceNumber = new ExcelWriterClasses.TemplateCell(invoice.ID.ToString("D6") + " от " + invoice.CreateDateShort);
            ExcelWriterClasses.TemplateCell contragentName = new ExcelWriterClasses.TemplateCell(invoice.AgentName);

            // InvoiceNumber gets the ID padded to six digits, so ID 42 becomes "000042 от "
            // followed by the short creation date.
            manager.AddCell("InvoiceNumber", invoiceNumber);
            manager.AddCell("ContragentName", contragentName);

            // Добавляем заявки
            double requestPriceSumm = 0;

            // Section headers are built with true, while every data row below uses false.
            ExcelWriterClasses.TemplateRow headerRequest = new ExcelWriterClasses.TemplateRow(true);
            // The header text goes in column A with an extra argument of 8, which only header
            // cells pass; data rows fill eight columns, A through H.
            ExcelWriterClasses.TemplateCell headerRequestNumber = new ExcelWriterClasses.TemplateCell("Заявки", null, "A", 0, 8);
            headerRequest.AddCell(headerRequestNumber);
            // AddRow appends in call order, so this header lands above the request rows and the
            // bill header lands below them.
            manager.AddRow("Table", headerRequest);

            // Ind is not reset between the two loops, so bill numbering continues after the
            // requests: with three requests, the first bill is numbered 4.
            int Ind = 1;
            foreach (RequestInAgentInvoice Item in AgentInvoiceModel.RequestInAgentInvoiceGetByAgentInvoiceID(invoice.ID))
            {
                ExcelWriterClasses.TemplateCell Cell1 = new ExcelWriterClasses.TemplateCell(Ind.ToString(), null, "A", 0);
                // Only the ID and price columns are typed as numbers; a null type leaves the other
                // cells as text.
                ExcelWriterClasses.TemplateCell Cell2 = new ExcelWriterClasses.TemplateCell(Item.RequestID.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "B", 0);
                ExcelWriterClasses.TemplateCell Cell3 = new ExcelWriterClasses.TemplateCell(Item.Request.LoadingDateTimeStr, null, "C", 0);
                ExcelWriterClasses.TemplateCell Cell4 = new ExcelWriterClasses.TemplateCell(Item.Request.FromName, null, "D", 0);
                ExcelWriterClasses.TemplateCell Cell5 = new ExcelWriterClasses.TemplateCell(Item.Request.SenderName, null, "E", 0);
                // Column F stays blank for requests, while bill rows put the project name there.
                ExcelWriterClasses.TemplateCell Cell6 = new ExcelWriterClasses.TemplateCell("", null, "F", 0);
                ExcelWriterClasses.TemplateCell Cell7 = new ExcelWriterClasses.TemplateCell(Item.Request.ContactAddress, null, "G", 0);
                // A null price counts as 0. ToString uses the current culture, so a comma decimal
                // separator is swapped for a dot, turning "1234,5" into "1234.5" for the numeric
                // cell.
                ExcelWriterClasses.TemplateCell Cell8 = new ExcelWriterClasses.TemplateCell((Item.Price ?? 0).ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "H", 0);

                ExcelWriterClasses.TemplateRow Row = new ExcelWriterClasses.TemplateRow(false);
                Row.AddCell(Cell1);
                Row.AddCell(Cell2);
                Row.AddCell(Cell3);
                Row.AddCell(Cell4);
                Row.AddCell(Cell5);
                Row.AddCell(Cell6);
                Row.AddCell(Cell7);
                Row.AddCell(Cell8);

                manager.AddRow("Table", Row);

                // Считем сумму
                requestPriceSumm = requestPriceSumm + (Item.Price ?? 0);

                Ind++;
            }

            ExcelWriterClasses.TemplateRow headerBill = new ExcelWriterClasses.TemplateRow(true);
            ExcelWriterClasses.TemplateCell headerBillNumber = new ExcelWriterClasses.TemplateCell("Накладные", null, "A", 0, 8);
            headerBill.AddCell(headerBillNumber);
            manager.AddRow("Table", headerBill);

            // Добавляем накладные
            foreach (BillInAgentInvoice Item in AgentInvoiceModel.BillInAgentInvoiceGetByAgentInvoiceID(invoice.ID))
            {
                CourierTask lastDelivery = null;
                // The last courier task in the returned sequence is taken as the delivery to
                // report. LastOrDefault yields null when the bill has no tasks.
                lastDelivery = CourierTaskModel.GetByObjectID(Item.BillID, CourierTaskObjectScope.Bill).LastOrDefault();

                // These placeholders stay in columns C and E whenever no courier task was found.
                string deliveryDT = "Не найдено";
                string contactFIO = "Не найдено";
                if (lastDelivery != null)
                {
                    deliveryDT = lastDelivery.ExecutedDateStr;
                    contactFIO = lastDelivery.ClientLFP;
                }

                ExcelWriterClasses.TemplateCell Cell1 = new ExcelWriterClasses.TemplateCell(Ind.ToString(), null, "A", 0);
                ExcelWriterClasses.TemplateCell Cell2 = new ExcelWriterClasses.TemplateCell(Item.BillID.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "B", 0);
                ExcelWriterClasses.TemplateCell Cell3 = new ExcelWriterClasses.TemplateCell(deliveryDT, null, "C", 0);
                ExcelWriterClasses.TemplateCell Cell4 = new ExcelWriterClasses.TemplateCell(Item.Bill.PlaceToNameShort, null, "D", 0);
                ExcelWriterClasses.TemplateCell Cell5 = new ExcelWriterClasses.TemplateCell(contactFIO, null, "E", 0);  
                ExcelWriterClasses.TemplateCell Cell6 = new ExcelWriterClasses.TemplateCell(Item.Bill.ProjectName, null, "F", 0);
                ExcelWriterClasses.TemplateCell Cell7 = new ExcelWriterClasses.TemplateCell(Item.Bill.ContactAddress, null, "G", 0);
                ExcelWriterClasses.TemplateCell Cell8 = new ExcelWriterClasses.TemplateCell((Item.Price ?? 0).ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "H", 0);

                ExcelWriterClasses.TemplateRow Row = new ExcelWriterClasses.TemplateRow(false);
                Row.AddCell(Cell1);
                Row.AddCell(Cell2);
                Row.AddCell(Cell3);
                Row.AddCell(Cell4);
                Row.AddCell(Cell5);
                Row.AddCell(Cell6);
                Row.AddCell(Cell7);
                Row.AddCell(Cell8);

                manager.AddRow("Table", Row);

                // Считем сумму
                requestPriceSumm = requestPriceSumm + (Item.Price ?? 0);

                Ind++;
            }

            // Добавляем итог 
            manager.AddCell("SummTotal", new ExcelWriterClasses.TemplateCell(requestPriceSumm.ToString().Replace(',', '.')));

            // Сохраняем файл
            byte[] fileData = manager.Parse();

            // Создаем объект Documents
            DateTime now = DateTime.Now;
            // Month, day, hour and minute are concatenated without zero padding, so single-digit
            // values appear as one character in the description.
            string documentDescription = "Счет агенту №" + invoice.ID.ToString() + " от " + now.Year + "-" + now.Month + "-" + now.Day + " " + now.Hour + "-" + now.Minute;

            // The owner ID is 0.
            Documents document = new Documents(articul, 0, scope, fileData, template.FileType, documentDescription, template.Description);

            return document;
        }
        
        /// <summary>
        /// Fills an address-book upload template with the contragent's ID and name taken from
        /// documentData. "ContragentID" must hold a boxed int, or the unboxing cast throws; a
        /// missing key throws as well.
        /// </summary>
        private static Documents CreateAddressBookAddFromFile(Dictionary<string, object> documentData, DocumentTemplatesArticul articul, DocumentTemplatesScope scope)
        {
            // Получаем данные
            int contragentId = (int)documentData["ContragentID"];
            // A direct string cast accepts null. A null name then leaves ContragentName empty and
            // adds nothing to the end of the file name.
            string contragentName = (string)documentData["ContragentName"];

            // Получаем шаблон
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
            // Создаем объект excel
            ExcelWriterClasses.ExcelWriterManager manager = new ExcelWriterClasses.ExcelWriterManager(template.FileData);

            // Добавляем поля
            manager.AddCell("ContragentID", new ExcelWriterClasses.TemplateCell(contragentId.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number));
            manager.AddCell("ContragentName", new ExcelWriterClasses.TemplateCell(contragentName));

            // Сохраняем файл
            byte[] fileData = manager.Parse();

            // Формируем имя файла
            string fileName = "Шаблон для загрузки адресной книги из файла для контрагента " + contragentName;

            // Создаем объект Documents
            Documents document = new Documents(articul, 0, scope, fileData, template.FileType, fileName, template.Description);

            return document;
        }
        /// <summary>
        /// Writes the geography catalog as a flat table, walking countries, then each country's
        /// regions, then each region's cities, depth first. Every level gets its own row, with
        /// ancestor names repeated and the deeper name columns left blank. Column D holds the ID of
        /// the deepest item on that row, so the blank columns tell which kind of ID it is. A
        /// country with two regions of three cities each yields 1 + 2 + 6 = 9 rows.
        /// </summary>
        private static Documents CreateCountryRegionCityCatalog(Dictionary<string, object> documentData, DocumentTemplatesArticul articul, DocumentTemplatesScope scope)
        {
            // Получаем шаблон
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
            // Создаем объект excel
            ExcelWriterClasses.ExcelWriterManager manager = new ExcelWriterClasses.ExcelWriterManager(template.FileData);

            foreach (Country Item in CountryManager.GetAll(false))
            {
                List<ExcelWriterClasses.TemplateCell> lstRowData1 = new List<ExcelWriterClasses.TemplateCell>();
                lstRowData1.Add(new ExcelWriterClasses.TemplateCell(Item.Name, null, "A", 0));
                lstRowData1.Add(new ExcelWriterClasses.TemplateCell("", null, "B", 0));
                lstRowData1.Add(new ExcelWriterClasses.TemplateCell("", null, "C", 0));
                lstRowData1.Add(new ExcelWriterClasses.TemplateCell(Item.ID.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "D", 0));

                // This TemplateRow constructor takes the finished cell list directly instead of
                // adding cells one by one.
                manager.AddRow("Table", new ExcelWriterClasses.TemplateRow(lstRowData1, false));

                foreach (Region RegionItem in RegionManager.GetByCountryId(Item.ID, false))
                {
                    List<ExcelWriterClasses.TemplateCell> lstRowData2 = new List<ExcelWriterClasses.TemplateCell>();
                    lstRowData2.Add(new ExcelWriterClasses.TemplateCell(Item.Name, null, "A", 0));
                    lstRowData2.Add(new ExcelWriterClasses.TemplateCell(RegionItem.Name, null, "B", 0));
                    lstRowData2.Add(new ExcelWriterClasses.TemplateCell("", null, "C", 0));
                    lstRowData2.Add(new ExcelWriterClasses.TemplateCell(RegionItem.ID.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "D", 0));

                    manager.AddRow("Table", new ExcelWriterClasses.TemplateRow(lstRowData2, false));

                    // CityManager is queried once per region and RegionManager once per country,
                    // so the number of lookups grows with the size of the catalog.
                    foreach (City CityItem in CityManager.GetByRegionId(RegionItem.ID, false))
                    {
                        List<ExcelWriterClasses.TemplateCell> lstRowData3 = new List<ExcelWriterClasses.TemplateCell>();
                        lstRowData3.Add(new ExcelWriterClasses.TemplateCell(Item.Name, null, "A", 0));
                        lstRowData3.Add(new ExcelWriterClasses.TemplateCell(RegionItem.Name, null, "B", 0));
                        lstRowData3.Add(new ExcelWriterClasses.TemplateCell(CityItem.Name, null, "C", 0));
                        lstRowData3.Add(new ExcelWriterClasses.TemplateCell(CityItem.ID.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "D", 0));

                        manager.AddRow("Table", new ExcelWriterClasses.TemplateRow(lstRowData3, false));
                    }
                }
            }

            // Сохраняем файл
            byte[] fileData = manager.Parse();

            // The file name is fixed, so every catalog document carries the same name.
            string fileName = "Справочник стран, регионов и городов";

            // Создаем объект Documents
            Documents document = new Documents(articul, 0, scope, fileData, template.FileType, fileName, template.Description);

            return document;
        }

        /// <summary>
        /// Turns tariff calculator results into a report. "TableDict" maps arbitrary keys to
        /// dictionaries whose keys are calculator field names, and each entry with a non-blank
        /// "LabelTariff" becomes one row. Header fields come from the other dictionary keys and are
        /// written after the table rows.
        /// </summary>
        private static Documents CreateCalculatorReport(Dictionary<string, object> documentData, DocumentTemplatesArticul articul, DocumentTemplatesScope scope)
        {
            // The cast needs the exact nested Dictionary type, or it throws InvalidCastException
            // before any row is written.
            Dictionary<string, Dictionary<string, string>> Data = (Dictionary<string, Dictionary<string, string>>)documentData["TableDict"];

            // The as operator gives null when the value is not a string, but a missing key still
            // throws KeyNotFoundException.
            string contragentName = documentData["ContragentName"] as string;
            string contryFrom = documentData["CountryFromName"].ToString();
            string contryTo = documentData["CountryToName"].ToString();
            double MayOrderPrice = Convert.ToDouble(documentData["DeclaredValue"]);
            double TotalTariff = Convert.ToDouble(documentData["TotalTariff"]);

            // Получаем шаблон
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
            // Создаем объект excel
            ExcelWriterClasses.ExcelWriterManager manager = new ExcelWriterClasses.ExcelWriterManager(template.FileData);

            int Ind = 1;
            // Rows follow the dictionary's enumeration order of keys, not any numeric order in the
            // keys themselves.
            foreach (string key in Data.Keys)
            {
                // An entry missing any expected key, or holding a null LabelTariff, throws inside
                // this try. The empty catch skips that entry, so no row is added and Ind does not
                // advance.
                try
                {
                    Dictionary<string, string> dic0 = Data[key];

                    // Entries with a blank or whitespace-only tariff produce no row and use up no
                    // number: tariffs "", "500", "700" give rows numbered 1 and 2.
                    if (dic0["LabelTariff"].ToString().Trim() != string.Empty)
                    {
                        List<ExcelWriterClasses.TemplateCell> cellLST = new List<ExcelWriterClasses.TemplateCell>();
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(Ind.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A", 0));
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(dic0["DDLServiceText"], null, "B", 0));
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(dic0["DDLRegionFromText"], null, "C", 0));
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(dic0["DDLRegionToText"], null, "D", 0));                      
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(dic0["DDLCargoTypeText"], null, "E", 0));
                        // Weight and tariff are written as text cells exactly as the calculator
                        // displayed them, not as numbers.
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(dic0["TextBoxWeight"], null, "F", 0));
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(dic0["LabelTariff"], null, "G", 0));
                        cellLST.Add(new ExcelWriterClasses.TemplateCell(dic0["LabelDeliveryTime"], null, "H", 0));

                        manager.AddRow("Table", new ExcelWriterClasses.TemplateRow(cellLST, false));
                        Ind++;
                    }
                }
                catch
                {
                }
            }

            // A null contragent name, from a non-string value or an explicit null, is shown as "Не
            // указан".
            string contragent = "Не указан";
            if (contragentName != null) contragent = contragentName;
            manager.AddCell("Contragent", new ExcelWriterClasses.TemplateCell(contragent));
            manager.AddCell("CountryFrom", new ExcelWriterClasses.TemplateCell(contryFrom));
            manager.AddCell("CountryTo", new ExcelWriterClasses.TemplateCell(contryTo));
            // N2 formats with the current culture's group and decimal separators and two decimals.
            // Unlike the invoice, there is no comma-to-dot replacement here, and the result goes
            // in as text.
            manager.AddCell("DeclaredValue", new ExcelWriterClasses.TemplateCell(MayOrderPrice.ToString("N2")));
            manager.AddCell("TotalTariff", new ExcelWriterClasses.TemplateCell(TotalTariff.ToString("N2")));

            // Сохраняем файл
            byte[] fileData = manager.Parse();

            // The name combines the culture-dependent short date with unpadded hour, minute and
            // second. Reports made in the same second therefore get the same name.
            string fileName = "Калькулятор тарифов отчет "+System.DateTime.Now.ToShortDateString()+" "+System.DateTime.Now.Hour.ToString()+"-"+System.DateTime.Now.Minute.ToString()+ "-" + System.DateTime.Now.Second.ToString(); ;

            // Создаем объект Documents
            Documents document = new Documents(articul, 0, scope, fileData, template.FileType, fileName, template.Description);

            return document;
        }



        /// <summary>
        /// Its parameter order is scope then articul, the reverse of the other builders, so callers
        /// must pass arguments by position accordingly. Rows follow the order of the "bills" list.
        /// Every bill's ID must be a key in "expireddays", otherwise KeyNotFoundException stops the
        /// whole report.
        /// </summary>
        private static Documents CreateBillShippingExpired(Dictionary<string, object> documentData, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            // Получаем параметры
            List<Bill> bills = (List<Bill>) documentData["bills"];
            Dictionary<int, double> expireddays = (Dictionary<int,double>) documentData["expireddays"];

            // Получаем данные шаблона
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);

            // Открываем шаблон файла
            ExcelWriterClasses.ExcelWriterManager manager = new ExcelWriterClasses.ExcelWriterManager(template.FileData);

            // The date is captured once and reused in the CreateDate cell and the document name,
            // so both always match.
            string fileCrateDate = DateTime.Now.ToShortDateString();

            // Добавляем ячейки
            manager.AddCell("CreateDate", new ExcelWriterClasses.TemplateCell(fileCrateDate));

            int rowNumber = 1;
            foreach (Bill bill in bills)
            {
                // These cells use the constructor form without the trailing 0 argument that the
                // other builders pass.
                ExcelWriterClasses.TemplateCell number = new ExcelWriterClasses.TemplateCell(rowNumber.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A");
                ExcelWriterClasses.TemplateCell billNumber = new ExcelWriterClasses.TemplateCell(bill.IDPub, null, "B");
                ExcelWriterClasses.TemplateCell createDate = new ExcelWriterClasses.TemplateCell(bill.AcceptToStoreDateShort, null, "C");
                ExcelWriterClasses.TemplateCell contragentName = new ExcelWriterClasses.TemplateCell(bill.ClientName, null, "D");
                ExcelWriterClasses.TemplateCell sourceAddress = new ExcelWriterClasses.TemplateCell(bill.PlaceFromNameShort, null, "E");
                ExcelWriterClasses.TemplateCell destinationAddress = new ExcelWriterClasses.TemplateCell(bill.PlaceToNameShort, null, "F");
                ExcelWriterClasses.TemplateCell consolidator = new ExcelWriterClasses.TemplateCell(bill.ConsolidationAgentName, null, "G");
                ExcelWriterClasses.TemplateCell status = new ExcelWriterClasses.TemplateCell(bill.StatusName, null, "H");

                // The day count is read by bill ID, not by position in the list, so the two
                // collections need not be in the same order.
                double days = expireddays[bill.ID];
                // N0 rounds to a whole number and adds group separators, so 3.6 days is shown as
                // "4".
                ExcelWriterClasses.TemplateCell countDays = new ExcelWriterClasses.TemplateCell(days.ToString("N0"), null, "I");

                ExcelWriterClasses.TemplateRow row = new ExcelWriterClasses.TemplateRow(false);
                row.AddCell(number);
                row.AddCell(billNumber);
                row.AddCell(createDate);
                row.AddCell(contragentName);
                row.AddCell(sourceAddress);
                row.AddCell(destinationAddress);
                row.AddCell(consolidator);
                row.AddCell(status);
                row.AddCell(countDays);

                manager.AddRow("Table", row);
                rowNumber++;
            }

            byte[] fileData = manager.Parse();

            // The name repeats the same creation date shown in the sheet's CreateDate cell.
            string documentName = "Отчет о просроченных грузах " + fileCrateDate;

            Documents document = new Documents(articul, 0, scope, fileData, template.FileType, documentName, template.Description);
            return document;
        }  
    }
}
