/*
 * Tests that DocumentsModel.CreateDocument fills each template scope and articul with the right
 * values. Each test creates its records through the model and manager classes, builds a document
 * and reads it back. Excel output is unpacked by Cells into a map from cell reference to text, and
 * Pictures returns the widths of absolutely anchored drawings; CSV output is decoded from code
 * page 1251. NewBill and ReportData build the shared inputs: a fresh city, agent, request and
 * bill, and the dictionary that report templates read by key. AddRows writes user-filled rows into
 * a generated workbook so the address book import can run on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MySqlConnector;
using Xunit;
using DW = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace DaltaNia.Tests
{
    /// <summary>Documents filled from the templates in DocumentTemplates, read back with DocumentFormat.OpenXml.</summary>
    public class DocumentsTests
    {
        /// <summary>Text of every cell of the first sheet, by reference ("B2").</summary>
        internal static Dictionary<string, string> Cells(byte[] xlsx)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            // Opens the package read-only over the bytes. Takes the first sheet listed in the
            // workbook and resolves its relationship id to the worksheet part.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                WorkbookPart wb = doc.WorkbookPart;
                WorksheetPart ws = (WorksheetPart)wb.GetPartById(wb.Workbook.Sheets.Elements<Sheet>().First().Id);
                foreach (Cell c in ws.Worksheet.Descendants<Cell>())
                {
                    // Inline strings give their inner text; other cells give the raw CellValue
                    // text, which for a shared-string cell is the table index, not the text. A
                    // cell with neither maps to "", so a present but empty cell differs from an
                    // absent key, which tests check with ContainsKey.
                    ret[c.CellReference.Value] = c.InlineString != null ? c.InlineString.InnerText : c.CellValue != null ? c.CellValue.Text : "";
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the document and fails the test unless the template produced an Excel file, then
        /// returns its cells.
        /// </summary>
        private static Dictionary<string, string> Create(object data, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            Documents doc = DocumentsModel.CreateDocument(data, scope, articul);
            Assert.Equal(DocumentTemplatesFileType.Excel, doc.FileType);
            return Cells(doc.FileData);
        }

        /// <summary>Width in EMU of each picture placed on the first sheet.</summary>
        private static List<long> Pictures(byte[] xlsx)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                // Takes the first worksheet part in the package, which can differ from the first
                // sheet listed in the workbook that Cells reads. If the sheet has no drawings
                // part, the next line throws.
                DrawingsPart drawings = doc.WorkbookPart.WorksheetParts.First().DrawingsPart;
                // Only AbsoluteAnchor pictures are listed; pictures with one- or two-cell anchors
                // are not counted. Cx is the width of the extent.
                return drawings.WorksheetDrawing.Elements<DW.AbsoluteAnchor>().Select(a => a.Extent.Cx.Value).ToList();
            }
        }

        private static string Csv(object data, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            Documents doc = DocumentsModel.CreateDocument(data, scope, articul);
            Assert.Equal(DocumentTemplatesFileType.CSV, doc.FileType);
            // Decodes with the Windows-1251 code page, so Cyrillic text can be compared with the
            // literals in these tests.
            return Encoding.GetEncoding(1251).GetString(doc.FileData);
        }

        /// <summary>A bill of a new request of a new agent, in a new city (one seat, 2.5 kg, 1000 / 900 unless given), numbered as the client numbers it.</summary>
        private static Bill NewBill(out int cityId, out int agentId, int? serviceId = null, double? declaredValue = null, double initialPrice = 1000, double totalPrice = 900)
        {
            cityId = ContragentTests.NewCity().Item3;
            agentId = CourierTaskTests.AddAgent();
            int requestId = CourierTaskTests.AddRequest(cityId, agentId);
            // The bill number comes from ComputeNewBillIDPub for the request. The receiving place
            // is the new city at city scope, with weight 2.5, the given prices, the optional
            // service and declared value, and the start status for false.
            return BillModel.GetByID(BillModel.Add(BillModel.ComputeNewBillIDPub(requestId), requestId, cityId, RegionsBindingScope.City, 1, "ул. Получателя, 2",
                "Получатель", "222", "r@x.ru", "груз", 1, null, 2.5, null, null, initialPrice, totalPrice, 1, 3, null, null, serviceId, BillModel.GetStartBillStatus(false).ID,
                "ООО Получатель", declaredValue, null, null, null, "Проект"));
        }

        /// <summary>
        /// Overload for tests that need neither the city id nor the agent id.
        /// </summary>
        private static Bill NewBill()
        {
            int cityId, agentId;
            return NewBill(out cityId, out agentId);
        }

        [Fact]
        public void BillAndBillDoubleCarryTheNumberPlacesAndBarcodePicture()
        {
            int cityId, agentId;
            Bill b = NewBill(out cityId, out agentId);
            City city = CityManager.GetById(cityId, false);
            // Both the sender and the receiver are expected to show the country, region and city
            // of the one city NewBill created.
            string[] place = { CountryManager.GetById(city.Region.CountryID, false).Name, city.Region.Name, city.Name };

            Documents bill = DocumentsModel.CreateDocument(b, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.Bill);
            Dictionary<string, string> cells = Cells(bill.FileData);
            Assert.Equal(b.IDPub, cells["B2"]);
            Assert.Equal("ООО Отправитель", cells["B12"]);
            // Sender country, region and city in B8:B10, the receiver's in D8:D10.
            Assert.Equal(place, new[] { cells["B8"], cells["B9"], cells["B10"] });
            Assert.Equal(place, new[] { cells["D8"], cells["D9"], cells["D10"] });
            // 190 px at 96 dpi, 9525 EMU a pixel
            Assert.Equal(new List<long> { 1809750 }, Pictures(bill.FileData));

            // BillDouble puts two copies on one sheet. The number moves 28 rows down (B2 to B30)
            // and the places move likewise (B8 to B36), so two barcode pictures are placed.
            Documents copies = DocumentsModel.CreateDocument(b, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillDouble);
            cells = Cells(copies.FileData);
            Assert.Equal(b.IDPub, cells["B30"]);
            Assert.Equal("2.5", cells["D44"]);
            Assert.Equal(place, new[] { cells["B36"], cells["B37"], cells["B38"] });
            Assert.Equal(place, new[] { cells["D36"], cells["D37"], cells["D38"] });
            Assert.Equal(2, Pictures(copies.FileData).Count);
        }

        [Fact]
        public void LabelsGiveOneBlockPerSeatForOneBillOrAList()
        {
            Bill b = BillTests.NewBill(false, 2);

            // The single-bill label has the bill number in A20 and "2" in A22, and nothing at A39,
            // so the output ends before row 39.
            Dictionary<string, string> one = Create(b, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillLabel);
            Assert.Equal(b.IDPub, one["A20"]);
            Assert.Equal("2", one["A22"]);
            Assert.False(one.ContainsKey("A39"));

            Bill other = NewBill();
            // Blocks follow the list order. The one-seat bill "other" starts at A1. b's number
            // appears at A39, 19 rows after A20, which matches its place in the single-bill
            // output. Nothing is written at A58.
            Dictionary<string, string> mass = Create(new List<Bill> { other, b }, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillLabel);
            Assert.Equal(other.IDPub, mass["A1"]);
            Assert.Equal(b.IDPub, mass["A39"]);
            Assert.False(mass.ContainsKey("A58"));
        }

        [Fact]
        public void BillAddFromFileWritesOneRowPerBillWithTheChosenPlaceAndServices()
        {
            int cityId, agentId;
            Bill b = NewBill(out cityId, out agentId);
            Request r = RequestModel.GetById(b.RequestID);
            // The template reads these keys. Unset choices are passed as null entries, not left
            // out. ExServices holds the Pallet extra service and NumberOfSeats is 3.
            Dictionary<string, object> data = new Dictionary<string, object> { { "Request", r }, { "BillNumber", 2 }, { "ServiceID", null },
                { "ServiceName", null }, { "ToID", cityId }, { "ToScope", RegionsBindingScope.City }, { "ExServices", new List<ExServiceArticul> { ExServiceArticul.Pallet } },
                { "NumberOfSeats", 3 }, { "CODSumm", null }, { "PayTypeID", null }, { "PayTypeName", null }, { "CargoTypeID", null }, { "CargoTypeName", null },
                { "IsCache", null }, { "IsCacheName", null } };

            Dictionary<string, string> cells = Create(data, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillAddFromFile);
            // The request number is zero-padded to six digits, e.g. 42 prints as 000042.
            Assert.Equal(r.ID.ToString("D6"), cells["B2"]);
            Assert.Equal(CityManager.GetById(cityId, false).Name, cells["E15"]);
            Assert.Equal("3", cells["K15"]);
            // The chosen Pallet service shows as "Да" in its column.
            Assert.Equal("Да", cells["U14"]);
            // Nothing is written in row 16, so the output ends at row 15.
            Assert.False(cells.ContainsKey("A16"));
        }

        [Fact]
        public void ShippingExpiredReportsListTheOverdueDaysAndTheDeliveryOneAlsoAsCsv()
        {
            Bill b = NewBill();
            // expireddays is keyed by bill id; the overdue value 2.6 is expected to print as the
            // whole number "3" in I5.
            Dictionary<string, object> data = new Dictionary<string, object> { { "bills", new List<Bill> { b } },
                { "expireddays", new Dictionary<int, double> { { b.ID, 2.6 } } }, { "useCSV", false } };

            Dictionary<string, string> cells = Create(data, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillShippingExpired);
            Assert.Equal(b.IDPub, cells["B5"]);
            Assert.Equal("3", cells["I5"]);
            Assert.Equal(b.IDPub, Create(data, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillShippingDeliveryExpired)["B5"]);

            // Changing useCSV in the same dictionary switches the delivery-expired report to CSV.
            // Its row begins with position 1 and the bill number.
            data["useCSV"] = true;
            Assert.Contains("1;" + b.IDPub + ";", Csv(data, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillShippingDeliveryExpired));
        }

        [Fact]
        public void DeliveryExpiredReportOfAPeriodWithoutBillsIsEmpty()
        {
            // Adds an SLA calendar day on 31 December of a random far-future year, so repeated
            // runs are unlikely to insert the same date. The date lies well outside the 1990
            // period queried below.
            SLAManager.Add(new DateTime(new Random().Next(3000, 9000), 12, 31), false, "Будни", 1);
            Dictionary<int, double> expiredDays;
            // A single day in 1990 is queried, so none of the bills the tests create falls in the
            // period.
            List<Bill> bills = BillModel.GetDeliveryExpiredBills(new DateTime(1990, 1, 1), new DateTime(1990, 1, 1, 23, 59, 59), out expiredDays);
            Assert.Empty(bills);
            Dictionary<string, object> data = new Dictionary<string, object> { { "bills", bills }, { "expireddays", expiredDays }, { "useCSV", false } };
            // With no bills, the first data cell B5 still exists and holds an empty string rather
            // than being absent.
            Assert.Equal("", Create(data, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillShippingDeliveryExpired)["B5"]);
        }

        [Fact]
        public void ConsolidationDocumentsCarryItsNumberBillsAndAgent()
        {
            int cityId, agentId;
            Bill b = NewBill(out cityId, out agentId);
            int id = ConsolidationModel.Add("П-1", cityId, RegionsBindingScope.City, cityId, RegionsBindingScope.City, 12.6, 3, 1, "Опись", agentId,
                null, null, null, null, null, new List<Bill> { b }, 1, 10, 20, 30);
            // The same dictionary serves all four consolidation templates; SenderName is passed as
            // plain text.
            Dictionary<string, object> data = new Dictionary<string, object> { { "Consolidation", ConsolidationModel.GetByID(id) }, { "SenderName", "Склад" } };

            Documents manifest = DocumentsModel.CreateDocument(data, DocumentTemplatesScope.Consolidation, DocumentTemplatesArticul.ConsolidationManifest);
            Dictionary<string, string> cells = Cells(manifest.FileData);
            Assert.Equal(id.ToString(), cells["B2"]);
            Assert.Equal(b.IDPub, cells["C10"]);
            Assert.Equal("2.5", cells["F11"]);
            // The manifest carries exactly one picture.
            Assert.Single(Pictures(manifest.FileData));

            Assert.Equal("13", Create(data, DocumentTemplatesScope.Consolidation, DocumentTemplatesArticul.ConsolidationTTN)["B10"]);
            string agent = ContragentModel.GetById(agentId, true).Name;
            Assert.Equal(agent, Create(data, DocumentTemplatesScope.Consolidation, DocumentTemplatesArticul.ConsolidationLabel)["B4"]);
            // Only the start of B2 is checked against the agent's name, so more text may follow it
            // in that cell.
            Assert.StartsWith(agent, Create(data, DocumentTemplatesScope.Consolidation, DocumentTemplatesArticul.ConsolidationVnukovoCargo)["B2"]);
        }

        [Fact]
        public void RoutingSheetsHaveTwoRowsPerTaskAndTheTotalsBelow()
        {
            // Sets ru-RU for the current thread. The sheet values below still read with a point,
            // as in "3.75", because Cells returns the stored cell text.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            int cityId, agentId;
            Bill b = NewBill(out cityId, out agentId);
            Courier courier = CourierTests.AddCourier();
            List<CourierTask> tasks = new List<CourierTask>();
            // Two tasks of 1.5 and 2.25 give the totals: count 2 and weight 1.5 + 2.25 = 3.75.
            foreach (double weight in new[] { 1.5, 2.25 })
            {
                tasks.Add(CourierTaskModel.GetByID(CourierTaskModel.Add(b.ID, CourierTaskObjectScope.Bill, 1, courier.ID, true, CourierTaskStatus.Active,
                    "ул. Задачи, 3", DateTime.Today.AddDays(1), cityId, RegionsBindingScope.City, false, "Контакт", "", "", "", "Компания", null, 1, weight, b.IDPub, 1)));
            }
            Dictionary<string, object> data = new Dictionary<string, object> { { "Tasks", tasks }, { "Author", "Диспетчер" }, { "Basis", "План" }, { "Office", "Склад" } };

            Dictionary<string, string> delivery = Create(data, DocumentTemplatesScope.CourierTask, DocumentTemplatesArticul.CourierTaskRoutingSheetDelivery);
            // In both routing sheets the totals sit in row 10: the task count in B10 and the
            // weight sum in D10.
            Assert.Equal(courier.LFP, delivery["B2"]);
            Assert.Equal(b.IDPub, delivery["B8"]);
            Assert.Equal("2", delivery["B10"]);
            Assert.Equal("3.75", delivery["D10"]);
            Dictionary<string, string> fence = Create(data, DocumentTemplatesScope.CourierTask, DocumentTemplatesArticul.CourierTaskRoutingSheetFence);
            Assert.Equal("2.25", fence["D9"]);
            Assert.Equal("3.75", fence["D10"]);
        }

        /// <summary>What the report view models pass: period, names, the bills and the CSV switch.</summary>
        private static Dictionary<string, object> ReportData(Bill b, bool csv)
        {
            // Each report template reads the keys it needs. The CSV switch here is "usecsv" in
            // lower case, unlike the "useCSV" key in the shipping-expired data.
            return new Dictionary<string, object> { { "period", "январь" }, { "contragentName", "Клиент" }, { "agentName", "Агент" },
                { "placeStr", "Тула" }, { "bills", new List<Bill> { b } }, { "usecsv", csv } };
        }

        [Fact]
        public void ClientReportBillsListsTheBillsAsSheetOrCsv()
        {
            Bill b = NewBill();
            Dictionary<string, string> cells = Create(ReportData(b, false), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ClientReportBills);
            Assert.Equal("январь", cells["B2"]);
            Assert.Equal(b.IDPub, cells["C6"]);
            // The CSV is split on line feeds. Line index 2 is the header and index 3 is the first
            // bill. Columns are found by header name, so a change in column order does not break
            // the test.
            string[] lines = Csv(ReportData(b, true), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ClientReportBills).Split('\n');
            string[] head = lines[2].Split(';'), row = lines[3].Split(';');
            Assert.Equal(head.Length, row.Length);
            Assert.Equal(b.RequestID.ToString(), row[Array.IndexOf(head, "Номер заявки")]);
            Assert.Equal("ООО Отправитель", row[Array.IndexOf(head, "Отправитель")]);
        }

        [Fact]
        public void ReportPayByReciverTotalsTheDiscountPricesAsSheetOrCsv()
        {
            Bill b = NewBill();
            BillExServiceModel.Add(b, ExServiceArticul.Pallet, 1, 100);
            // Without discount 1000 - 100 = 900; discount (1000 - 900 + 100) / 1000 = 20 %; with it 720.
            Dictionary<string, string> cells = Create(ReportData(b, false), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportPayByReciver);
            Assert.Equal(b.IDPub, cells["B5"]);
            // Sheet money values have two decimals and a point, while the CSV below writes the
            // same numbers with a comma.
            Assert.Equal(new[] { "900.00", "20.00", "720.00" }, new[] { cells["O5"], cells["P5"], cells["Q5"] });
            // T6, below the only bill row, is expected to hold 900.00, that bill's price without
            // discount.
            Assert.Equal("900.00", cells["T6"]);
            string csv = Csv(ReportData(b, true), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportPayByReciver);
            Assert.Contains("№ " + b.IDPub + ";", csv);
            Assert.Contains(";900,00;20,00;720,00;", csv);
        }

        [Fact]
        public void ReportSendToAgentListsTheBillsAsSheetOrCsv()
        {
            Bill b = NewBill();
            Dictionary<string, string> cells = Create(ReportData(b, false), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportSendToAgent);
            Assert.Equal("Агент", cells["B3"]);
            Assert.Equal(b.IDPub, cells["C6"]);
            Assert.Contains("№ " + b.IDPub + ";", Csv(ReportData(b, true), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportSendToAgent));
        }

        [Fact]
        public void ReportEmptyBillsListsTheBillsAsSheetOrCsv()
        {
            Bill b = NewBill();
            Assert.Equal(b.RequestID.ToString(), Create(ReportData(b, false), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportEmptyBills)["C5"]);
            // The CSV row reads position 1, then the bill number, then the request number.
            Assert.Contains("1;" + b.IDPub + ";" + b.RequestID + ";", Csv(ReportData(b, true), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportEmptyBills));
        }

        [Fact]
        public void ReportActiveBillsListsTheBillsAsSheetOrCsv()
        {
            Bill b = NewBill();
            Dictionary<string, string> cells = Create(ReportData(b, false), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportActiveBills);
            Assert.Equal("Тула", cells["B3"]);
            Assert.Equal(b.IDPub, cells["A6"]);
            Assert.Contains(b.IDPub + ";", Csv(ReportData(b, true), DocumentTemplatesScope.Report, DocumentTemplatesArticul.ReportActiveBills));
        }

        [Fact]
        public void InvoiceHasASectionPerServiceWithItsBillsThenTheFeeAndTheExtraServices()
        {
            int cityId, agentId;
            // Insurance 1 % of the declared 20000 is a fee of 200.
            int serviceId = ServiceModel.Add(PlacesTests.Unique("Услуга"), 1, true, 1, 0, 0, 0, 0, 0, 0, null, 1);
            // The bill uses the new service with a declared value of 20000 and the default prices
            // of 1000 and 900.
            Bill b = NewBill(out cityId, out agentId, serviceId, 20000);
            BillExServiceModel.Add(b, ExServiceArticul.Pallet, 1, 150);
            int id = InvoiceModel.Add(CourierTaskTests.AddAgent(), agentId);
            // The bill is entered twice: once under its service and once under the Pallet extra
            // service, which gives the invoice separate sections.
            InvoiceModel.AddBillInInvoice(id, b.ID, b.IDPub, serviceId, null, agentId);
            InvoiceModel.AddBillInInvoice(id, b.ID, b.IDPub, null, ExServiceArticul.Pallet, agentId);

            Dictionary<string, string> cells = Create(InvoiceModel.GetByID(id), DocumentTemplatesScope.Invoice, DocumentTemplatesArticul.Invoice);
            Assert.StartsWith(id.ToString("D6") + " от ", cells["B2"]);
            Assert.StartsWith("Услуга: ", cells["A7"]);
            Assert.Equal(b.IDPub, cells["B8"]);
            // Without discount 1000 - 200 - 150 = 650; discount (200 + 1000 - 900 + 150) / 1000 = 45 %.
            Assert.Equal(new[] { "650.00", "45.00", "357.50" }, new[] { cells["V8"], cells["W8"], cells["X8"] });
            // The generated document keeps the scope it was requested with.
            Assert.Equal(DocumentTemplatesScope.Invoice, DocumentsModel.CreateDocument(InvoiceModel.GetByID(id), DocumentTemplatesScope.Invoice, DocumentTemplatesArticul.Invoice).Scope);
            // The declared-value fee of 200 gets its own section after the service section, with
            // the amount in X10.
            Assert.Equal("Услуга: Сбор за объявленную стоимость", cells["A9"]);
            Assert.Equal(new[] { b.IDPub, "200.00" }, new[] { cells["B10"], cells["X10"] });
            Assert.Equal("Услуга: " + ExServiceBindingModel.GetExServiceArticulStrDisplay(ExServiceArticul.Pallet), cells["A11"]);
            Assert.Equal(b.IDPub, cells["B12"]);
            // Column B ends at row 12, so each section has the one bill row only.
            Assert.False(cells.ContainsKey("B13"));
        }

        /// <summary>An extra service carries no discount: the packing line prints and sums at its own 150.</summary>
        [Theory]
        [InlineData(1500, 1350, "1120.5")] // discount 33 %: 1150 less 33 % is 770.50, then 200 and 150
        [InlineData(1000, 1350, "1000")] // no discount: 650, then 200 and 150
        public void InvoicePrintsAnExtraServiceAtItsOwnPrice(double initialPrice, double totalPrice, string summTotal)
        {
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            int cityId, agentId;
            int serviceId = ServiceModel.Add(PlacesTests.Unique("Услуга"), 1, true, 1, 0, 0, 0, 0, 0, 0, null, 1);
            Bill b = NewBill(out cityId, out agentId, serviceId, 20000, initialPrice, totalPrice);
            BillExServiceModel.Add(b, ExServiceArticul.Pack, 1, 150);
            int id = InvoiceModel.Add(CourierTaskTests.AddAgent(), agentId);
            InvoiceModel.AddBillInInvoice(id, b.ID, b.IDPub, serviceId, null, agentId);
            InvoiceModel.AddBillInInvoice(id, b.ID, b.IDPub, null, ExServiceArticul.Pack, agentId);

            // The bill's declared value of 20000 adds the fee section, so the Pack section lands
            // at A11 as the Pallet section did above.
            Dictionary<string, string> cells = Create(InvoiceModel.GetByID(id), DocumentTemplatesScope.Invoice, DocumentTemplatesArticul.Invoice);
            Assert.Equal("Услуга: Дополнительная упаковка", cells["A11"]);
            // The packing line shows 150.00 in both the price and the discounted price columns.
            Assert.Equal(new[] { "150.00", "150.00" }, new[] { cells["V12"], cells["X12"] });
            // The total in X13 has no fixed decimals, unlike the 150.00 cells, e.g. "1120.5" and
            // "1000".
            Assert.Equal(summTotal, cells["X13"]);
        }

        [Fact]
        public void AgentInvoiceListsRequestsThenBillsWithTheTotal()
        {
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            int cityId, agentId;
            Bill b = NewBill(out cityId, out agentId);
            // The agent invoice starts with the status whose articul is "create" in the
            // agent-invoice scope.
            int id = AgentInvoiceModel.AgentInvoiceAdd(StatusModel.GetByArticul("create", StatusScope.AgentInvoice).ID, agentId, 1);
            AgentInvoiceModel.RequestInAgentInvoiceAdd(id, b.RequestID, 1);
            AgentInvoiceModel.BillInAgentInvoiceAdd(id, b.ID, 1);
            // The sums 7.5 and 120.5 are set by updates after the request and bill are added.
            // Single throws if the request or bill is found in more than one agent invoice.
            AgentInvoiceModel.RequestInAgentInvoiceUpd(AgentInvoiceModel.RequestInAgentInvoiceGetByRequestID(b.RequestID).Single().ID, 7.5, 1);
            AgentInvoiceModel.BillInAgentInvoiceUpd(AgentInvoiceModel.BillInAgentInvoiceGetByBillID(b.ID).Single().ID, 120.5, 1);

            Dictionary<string, string> cells = Create(AgentInvoiceModel.AgentInvoiceGetByID(id), DocumentTemplatesScope.AgentInvoice, DocumentTemplatesArticul.AgentInvoice);
            // Requests come first under the "Заявки" heading, then bills under "Накладные", each
            // followed by its row.
            Assert.Equal("Заявки", cells["A6"]);
            Assert.Equal(b.RequestID.ToString(), cells["B7"]);
            Assert.Equal("Накладные", cells["A8"]);
            Assert.Equal(b.ID.ToString(), cells["B9"]);
            // H10 totals 7.5 + 120.5 = 128, printed without decimals.
            Assert.Equal(new[] { "7.5", "120.5", "128" }, new[] { cells["H7"], cells["H9"], cells["H10"] });
            Assert.Equal(DocumentTemplatesScope.AgentInvoice, DocumentsModel.CreateDocument(AgentInvoiceModel.AgentInvoiceGetByID(id), DocumentTemplatesScope.AgentInvoice, DocumentTemplatesArticul.AgentInvoice).Scope);
        }

        [Fact]
        public void AddressBookTemplateFilledByTheClientImportsItsValidRows()
        {
            int contragentId = CourierTaskTests.AddAgent();
            int cityId = ContragentTests.NewCity().Item3;
            Documents doc = DocumentsModel.CreateDocument(new Dictionary<string, object> { { "ContragentID", contragentId }, { "ContragentName", "Клиент" } },
                DocumentTemplatesScope.Other, DocumentTemplatesArticul.AddressBookAddFromFile);
            // The template generated for a client carries that contragent id in B5, which the
            // import reads later.
            Assert.Equal(contragentId.ToString(), Cells(doc.FileData)["B5"]);

            // User rows begin at row 8. The second row is expected to fail the check on its
            // binding field.
            byte[] file = AddRows(doc.FileData, 8,
                new[] { "Получатель", "Иванов", "ул. Мира, 1", "111", "222", "ivanov@mail.ru", "Город", cityId.ToString(), "Филиал" },
                new[] { "Кто-то", "Петров", "ул. Мира, 2", "", "", "", "Город", cityId.ToString(), "" });
            // With true only the check runs: every row is reported and nothing is stored, as the
            // empty address book below shows.
            string verified = AddressBookModel.ImportFromFile(file, true);
            Assert.Contains("Строка 8. Строка не содержит ошибок", verified);
            Assert.Contains("Строка 9. Поле Привязка заполнено не корректно", verified);
            Assert.Empty(AddressBookModel.GetBySenderID(contragentId));

            // With false the rows are imported. Only the valid row 8 is stored, which Single
            // confirms.
            AddressBookModel.ImportFromFile(file, false);
            AddressBook entry = AddressBookModel.GetBySenderID(contragentId).Single();
            Assert.Equal("Иванов", entry.ContactName);
            Assert.Equal("111", entry.ContactPhone);
            Assert.Equal("Филиал", entry.Addressee);
            Assert.Equal(AddressBookScope.Reciver, entry.Scope);
            Assert.Equal(cityId, entry.PlaceToID);

            // The blank template has no sender number: its rows are checked, not stored under sender 0.
            string name = PlacesTests.Unique("Сидоров");
            // The stored blank template has no contragent id in B5. The import reports row 5 for
            // this.
            byte[] blank = AddRows(DocumentTemplatesModel.GetByArticul(DocumentTemplatesArticul.AddressBookAddFromFile).FileData, 8,
                new[] { "Получатель", name, "ул. Мира, 1", "111", "222", "", "Город", cityId.ToString(), "" });
            Assert.Contains("Строка 5. Не удалось узнать номер контрагента", AddressBookModel.ImportFromFile(blank, false));
            // Counts rows for the unique name directly in the database, so no entry under any
            // sender id can escape the check.
            using (MySqlConnection conn = new MySqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM AddressBook WHERE ContactName = @Name", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@Name", name);
                Assert.Equal(0L, Convert.ToInt64(cmd.ExecuteScalar()));
            }
        }

        /// <summary>The workbook with text rows added to its first sheet from row firstRow on, as a user fills it.</summary>
        private static byte[] AddRows(byte[] xlsx, int firstRow, params string[][] rows)
        {
            // Copies into an expandable MemoryStream, because a MemoryStream built over an
            // existing array cannot grow when the package is saved.
            MemoryStream mem = new MemoryStream();
            mem.Write(xlsx, 0, xlsx.Length);
            // Disposing the document saves the changes into mem, so ToArray is read only after the
            // using block ends.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(mem, true))
            {
                SheetData sheetData = doc.WorkbookPart.WorksheetParts.First().Worksheet.GetFirstChild<SheetData>();
                for (int i = 0; i < rows.Length; i++)
                {
                    // New rows are appended after the existing ones. Spreadsheet rows must be in
                    // ascending order, so firstRow must lie below every row already in the sheet.
                    Row row = new Row { RowIndex = (uint)(firstRow + i) };
                    for (int c = 0; c < rows[i].Length; c++)
                    {
                        // The column letter is 'A' plus the index, which works for up to 26
                        // columns. Values are inline strings, which Cells reads back as text.
                        row.Append(new Cell { CellReference = (char)('A' + c) + (firstRow + i).ToString(), DataType = CellValues.InlineString,
                            InlineString = new InlineString(new Text(rows[i][c])) });
                    }
                    sheetData.Append(row);
                }
            }
            return mem.ToArray();
        }

        [Fact]
        public void CatalogListsCountryRegionAndCityWithTheirIds()
        {
            string country = PlacesTests.Unique("Страна");
            CountryManager.Add(country, 1, true, 1);
            int countryId = CountryManager.GetByName(country, false).ID;
            int regionId = RegionManager.Add(countryId, PlacesTests.Unique("Область"), 1, 1);
            string city = PlacesTests.Unique("Город");
            CityManager.Add(regionId, city, 1, false, 1);

            // The catalog takes no input data; it lists the places stored in the database.
            Dictionary<string, string> cells = Create(null, DocumentTemplatesScope.Other, DocumentTemplatesArticul.CountryRegionCityCatalog);
            // Finds the one cell holding the unique city name and drops its single column letter
            // to get the row number. Single fails if the name appears twice.
            string row = cells.Single(p => p.Value == city).Key.Substring(1);
            Assert.Equal(country, cells["A" + row]);
            Assert.Equal(CityManager.GetByName(regionId, city, false).ID.ToString(), cells["D" + row]);
            // The region's id is expected in column D one row above its city's row.
            Assert.Equal(regionId.ToString(), cells["D" + (int.Parse(row) - 1)]);
        }

        [Fact]
        public void CalculatorReportWritesOnlyFilledLines()
        {
            Dictionary<string, Dictionary<string, string>> table = new Dictionary<string, Dictionary<string, string>>();
            // The empty middle tariff marks a line that must not be written. Keys "row0" to "row2"
            // come from the table's count as it grows.
            foreach (string tariff in new[] { "1500", "", "700" })
            {
                table.Add("row" + table.Count, new Dictionary<string, string> { { "LabelTariff", tariff }, { "DDLServiceText", "Экспресс " + tariff },
                    { "DDLRegionFromText", "Москва" }, { "DDLRegionToText", "Тула" }, { "DDLCargoTypeText", "Документы" }, { "TextBoxWeight", "2" }, { "LabelDeliveryTime", "1" } });
            }
            Dictionary<string, object> data = new Dictionary<string, object> { { "TableDict", table }, { "ContragentName", null },
                { "CountryFromName", "Россия" }, { "CountryToName", "Россия" }, { "DeclaredValue", 0 }, { "TotalTariff", 2200 } };

            Dictionary<string, string> cells = Create(data, DocumentTemplatesScope.Other, DocumentTemplatesArticul.CalculatorReport);
            // A null ContragentName prints as "Не указан".
            Assert.Equal("Не указан", cells["B2"]);
            Assert.Equal("Экспресс 1500", cells["B9"]);
            Assert.Equal("2", cells["A10"]);
            Assert.Equal("700", cells["G10"]);
            Assert.False(cells.ContainsKey("A11"));
        }
    }
}
