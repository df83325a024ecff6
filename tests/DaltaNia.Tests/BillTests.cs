/*
 * Exercises the bill lifecycle against MariaDB: adding bills with public numbers, edits, prices,
 * status changes and traces, acceptance to store, handwritten bills, extra services, import from
 * an Excel template, and the status-based action check. The two NewBill helpers are shared with
 * BillSearchTests. One adds a mostly empty bill to an existing request, the other builds a fresh
 * city and request and returns the stored Bill. Fill writes values into a template's first sheet
 * so the import test can feed ExcelReaderManager a file filled in the way a user fills it.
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
using Xunit;
using Reader = DaltaNia.ExcelReaderManager.ExcelReaderManager;

namespace DaltaNia.Tests
{
    /// <summary>Bills through BillModel and BillExServiceModel, against MariaDB.</summary>
    public class BillTests
    {
        /// <summary>A new bill of the request with the next public number, to the given place.</summary>
        internal static int NewBill(int requestId, int? placeToId, RegionsBindingScope? placeToScope, int userId, bool received, int? seats = 1, double? weight = null)
        {
            // Only the place-to, user, seats, weight and start status are set, and every other
            // bill field is null. The received flag chooses the start status, which the tests show
            // as "fence" for false and "received" for true.
            return BillModel.Add(BillModel.ComputeNewBillIDPub(requestId), requestId, placeToId, placeToScope, userId, null, null, null, null,
                null, seats, null, weight, null, null, null, null, null, null, null, null, null, BillModel.GetStartBillStatus(received).ID,
                null, null, null, null, null, null);
        }

        /// <summary>
        /// The bill goes to the same city the request starts from, with user 5.
        /// </summary>
        internal static Bill NewBill(bool received, int? seats = 1, double? weight = null)
        {
            int regionId;
            int cityId = RequestTests.NewCity(out regionId);
            int requestId = RequestTests.NewRequest(cityId, RequestTests.UniqueId());
            return BillModel.GetByID(NewBill(requestId, cityId, RegionsBindingScope.City, 5, received, seats, weight));
        }

        [Fact]
        public void AddWithNewPublicNumberAndGetByIdNumberAndRequest()
        {
            int regionId;
            int cityId = RequestTests.NewCity(out regionId);
            int requestId = RequestTests.NewRequest(cityId, RequestTests.UniqueId());
            // A request's first number is its ID padded to six digits plus "001". For request 42
            // that is "000042001".
            string idPub = BillModel.ComputeNewBillIDPub(requestId);
            Assert.Equal(requestId.ToString("D6") + "001", idPub);
            Assert.Equal("fence", BillModel.GetStartBillStatus(false).Articul);

            int id = BillModel.Add(idPub, requestId, cityId, RegionsBindingScope.City, 5, "Куда", "Кому", "1", "x@y.z", "Опись", 2, 10, 3.5,
                20, 30, 100, 90, 1, 3, null, null, null, BillModel.GetStartBillStatus(false).ID, "ООО", 1000, true, null, null, "Проект");
            Bill b = BillModel.GetByID(id);
            Assert.Equal(idPub, b.IDPub);
            Assert.Equal("fence", b.StatusArticul);
            Assert.Equal(cityId, b.PlaceFromID);
            Assert.Equal(3.5, b.Weight);
            // PlaceToNameShort is the city's name as CityManager returns it.
            Assert.Equal(CityManagerName(cityId), b.PlaceToNameShort);
            Assert.Equal(id, BillModel.GetByIDPub(idPub).ID);
            Assert.Equal(id, BillModel.GetByRequestID(requestId).Single().ID);
            // Once one bill exists, the counter moves to "002", so it follows the bills already
            // stored for the request.
            Assert.Equal(requestId.ToString("D6") + "002", BillModel.ComputeNewBillIDPub(requestId));
            // An unknown public number yields null rather than an exception.
            Assert.Null(BillModel.GetByIDPub(PlacesTests.Unique("нет")));
        }

        private static string CityManagerName(int cityId)
        {
            return DaltaNia.Manager.CityManager.GetById(cityId, false).Name;
        }

        [Fact]
        public void EditSetPriceAndSetStatusAreStored()
        {
            Bill b = NewBill(false);
            b.ContactName = "Получатель";
            b.NumberOfSeats = 4;
            BillModel.Upd(b, 5, false, null);
            Assert.Equal("Получатель", BillModel.GetByID(b.ID).ContactName);
            Assert.Equal(4, BillModel.GetByID(b.ID).NumberOfSeats);

            // The arguments are the initial price, the discounted price, the cache flag and the
            // user, read back below in that order.
            BillModel.SetPrice(b.ID, 500, 450, true, 5);
            Bill priced = BillModel.GetByID(b.ID);
            Assert.Equal(500, priced.InitialPrice);
            Assert.Equal(450, priced.DiscountPrice);
            Assert.True(priced.IsCache);

            Status delivery = StatusModel.GetByArticul("delivery", StatusScope.Bill);
            BillModel.SetStatus(b.ID, delivery, 5, false);
            Bill moved = BillModel.GetByID(b.ID);
            Assert.Equal(delivery.ID, moved.StatusID);
            // SetStatus keeps the status it replaces in PrevStatusID.
            Assert.Equal(b.StatusID, moved.PrevStatusID);
            // Assert.Throws needs the exact type Exception, so a subclass thrown for the refused
            // trace would fail this assert.
            Assert.Throws<Exception>(() => BillModel.SetStatus(moved, StatusModel.GetByArticul("trace", StatusScope.Bill), 5, false));
        }

        [Fact]
        public void SetAndRemoveTraceRestoresThePreviousStatus()
        {
            Bill b = NewBill(true);
            int traceId = TraceModel.GetByScope(TraceScope.Bill, true).First().ID;
            BillModel.SetTrace(b.ID, traceId, "повреждена", 5, false);
            Bill traced = BillModel.GetByID(b.ID);
            Assert.Equal("trace", traced.StatusArticul);
            Assert.Equal(traceId, traced.TraceID);
            // A bill already in trace refuses a second trace.
            Assert.Throws<Exception>(() => BillModel.SetTrace(traced, traceId, "ещё", 5, false));

            // Removing the trace returns the bill to the status it held before, here "received",
            // and clears TraceID.
            BillModel.RemoveTrace(b.ID, 5);
            Bill back = BillModel.GetByID(b.ID);
            Assert.Equal("received", back.StatusArticul);
            Assert.Null(back.TraceID);
        }

        [Fact]
        public void DeliveryDelaySetsTheStatusAndComments()
        {
            Bill b = NewBill(true);
            // The delay reason is stored as a comment on the bill and read back through
            // CommentsManager with Bill scope.
            BillModel.DeliveryDelay(b.ID, "нет получателя", 5);
            Assert.Equal("deliverydelay", BillModel.GetByID(b.ID).StatusArticul);
            Assert.Contains(CommentsModelComments(b.ID), c => c == "нет получателя");
        }

        private static IEnumerable<string> CommentsModelComments(int billId)
        {
            return DaltaNia.Manager.CommentsManager.GetByObjectID(billId, CommentsScope.Bill).Select(c => c.Comment);
        }

        [Fact]
        public void AcceptToStoreElectronicAndHandwritten()
        {
            Bill b = NewBill(false, 1, 1.0);
            Assert.Null(b.AcceptToStoreDate);
            // The seats and weight given here replace the 1 and 1.0 set at creation. The call also
            // moves the bill from fence to received and stamps AcceptToStoreDate.
            BillModel.AcceptToStore(b, 3, 2.5, false, null, null, 5);
            Bill accepted = BillModel.GetByID(b.ID);
            Assert.Equal("received", accepted.StatusArticul);
            Assert.Equal(3, accepted.NumberOfSeats);
            Assert.Equal(2.5, accepted.Weight);
            Assert.NotNull(accepted.AcceptToStoreDate);

            Request r = RequestModel.GetById(b.RequestID);
            // A handwritten bill takes its number from the Request overload of
            // ComputeNewBillIDPub. Created as received, it gets an AcceptToStoreDate at once.
            int hw = BillModel.AddHandwritten(BillModel.ComputeNewBillIDPub(r), r, BillModel.GetStartBillStatus(true).ID, 7, false, null, null, "ООО Ромашка", 5);
            Bill handwritten = BillModel.GetByID(hw);
            Assert.Equal("received", handwritten.StatusArticul);
            Assert.Equal(7, handwritten.NumberOfSeats);
            Assert.Equal("ООО Ромашка", handwritten.ContactCompany);
            Assert.NotNull(handwritten.AcceptToStoreDate);
            Assert.Equal(2, BillModel.GetByRequestID(r.ID).Count);
        }

        [Fact]
        public void ExtraServicesAddListFindAndDelete()
        {
            Bill b = NewBill(true);
            // Each extra service is stored with its own price, so Pack can later be read back at
            // 150.
            BillExServiceModel.Add(b, ExServiceArticul.Pack, 5, 150);
            BillExServiceModel.Add(b, ExServiceArticul.Pallet, 5, 300);
            Assert.Equal(2, BillExServiceModel.GetByBillID(b.ID).Count);
            BillExService pack = BillExServiceModel.GetByBilIDAndExServiceArticul(b.ID, ExServiceArticul.Pack);
            Assert.Equal(150, pack.Price);
            Assert.Equal(pack.ID, BillExServiceModel.GetByID(pack.ID).ID);

            BillExServiceModel.Del(b, pack, 5);
            // After deletion, the lookup by articul returns null and only Pallet remains.
            Assert.Null(BillExServiceModel.GetByBilIDAndExServiceArticul(b.ID, ExServiceArticul.Pack));
            Assert.Equal(ExServiceArticul.Pallet, BillExServiceModel.GetByBillID(b.ID).Single().ExServiceArticul);
        }

        /// <summary>The first sheet with the given cells set as a user types them (numbers as number cells), rows and cells added where missing.</summary>
        internal static byte[] Fill(byte[] xlsx, Dictionary<string, object> cells)
        {
            // The bytes are copied into an expandable MemoryStream because opening a package for
            // editing needs a writable stream that can grow.
            MemoryStream mem = new MemoryStream();
            mem.Write(xlsx, 0, xlsx.Length);
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(mem, true))
            {
                WorkbookPart wb = doc.WorkbookPart;
                // The first Sheet entry in workbook order is resolved through its relationship ID
                // to its worksheet part.
                SheetData data = ((WorksheetPart)wb.GetPartById(wb.Workbook.Sheets.Elements<Sheet>().First().Id)).Worksheet.GetFirstChild<SheetData>();
                foreach (KeyValuePair<string, object> kv in cells)
                {
                    // The row number is taken from the reference's digits, so "F14" gives row 14.
                    uint r = uint.Parse(new string(kv.Key.Where(char.IsDigit).ToArray()));
                    Row row = data.Elements<Row>().FirstOrDefault(x => x.RowIndex.Value == r) ?? data.AppendChild(new Row { RowIndex = r });
                    Cell cell = row.Elements<Cell>().FirstOrDefault(x => x.CellReference.Value == kv.Key) ?? row.AppendChild(new Cell { CellReference = kv.Key });
                    // Invariant culture writes 12.5 as "12.5" even under the ru-RU culture set by
                    // the import test.
                    cell.CellValue = new CellValue(Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
                    // Strings become String cells and everything else becomes Number cells, as if
                    // typed into the sheet.
                    cell.DataType = kv.Value is string ? CellValues.String : CellValues.Number;
                }
            }
            // The bytes are read only after the using block, when disposing the document has
            // written the edits into the stream.
            return mem.ToArray();
        }

        [Fact]
        public void BillsFromAFileKeepTheScreensExtraServicesAndCodAndGetNumbersOfTheirOwn()
        {
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            var p = ServiceTariffTests.NewPricedService();
            Request r = RequestModel.GetById(RequestTests.NewRequest(p.A.City, RequestTests.UniqueId()));
            PayType pay = PayTypeManager.GetAll(false).First();
            CargoType cargo = CargoTypeManager.GetById(p.Cargo, false);

            // "Создать шаблон" (BillAddFromFile.buttonDoCreateTemplate_Click): 3 bills to region B, Pack and C.O.D. 1500 chosen.
            Documents doc = DocumentsModel.CreateDocument(new Dictionary<string, object> { { "Request", r }, { "BillNumber", 3 }, { "ServiceID", p.Service },
                { "ServiceName", ServiceModel.GetById(p.Service, false).Name }, { "ToID", p.B.Region }, { "ToScope", RegionsBindingScope.Region },
                { "ExServices", new List<ExServiceArticul> { ExServiceArticul.Pack, ExServiceArticul.COD } }, { "NumberOfSeats", 2 }, { "CODSumm", 1500 },
                { "PayTypeID", pay.ID }, { "PayTypeName", pay.Name }, { "CargoTypeID", cargo.ID }, { "CargoTypeName", cargo.Name }, { "IsCache", false },
                { "IsCacheName", "Нет" } }, DocumentTemplatesScope.Bill, DocumentTemplatesArticul.BillAddFromFile);
            // Rows 14 to 16 hold three bills. Column K (index 10) is seats and N (index 13) is
            // weight, while O, P and Q carry the 30 × 20 × 10 dimensions.
            Dictionary<string, object> cells = new Dictionary<string, object>();
            for (int row = 14; row <= 16; row++)
            {
                cells["F" + row] = "ООО Получатель"; cells["G" + row] = "Иванов"; cells["H" + row] = "ул. Ленина, 1";
                cells["N" + row] = 12.5; cells["O" + row] = 30; cells["P" + row] = 20; cells["Q" + row] = 10;
            }
            // A non-integer seat count makes row 16 the one the import skips.
            cells["K16"] = "два";

            // "Загрузить шаблон" (buttonDoUploadTemplate_Click): its columns U..AC, with the captions over them.
            Reader erm = new Reader(Fill(doc.FileData, cells));
            // Row 13 holds the captions across A..AC, 29 columns. The null end row makes the
            // second interval read data rows from 14 onward.
            erm.AddIntervalCells(13, 13, "A", "AC");
            erm.AddIntervalCells(14, null, "A", "AC");
            erm.ReadDocument();
            // The keys are zero-based column indexes: U is 20 through AC at 28. Index 26 (AA) is
            // left out because it holds the C.O.D. sum, not a yes/no flag.
            Dictionary<int, ExServiceArticul> flags = new Dictionary<int, ExServiceArticul> { { 20, ExServiceArticul.Pallet }, { 21, ExServiceArticul.Sort },
                { 22, ExServiceArticul.Pack }, { 23, ExServiceArticul.ReturnDocuments }, { 24, ExServiceArticul.EmptyTravel }, { 25, ExServiceArticul.COD },
                { 27, ExServiceArticul.Insurance }, { 28, ExServiceArticul.TakeOutOfPack } };
            List<string> captions = erm.CellsInterval[0].Values[0];
            Assert.All(flags, f => Assert.Contains(ExServiceBindingModel.GetExServiceArticulStrDisplay(f.Value), captions[f.Key]));
            Assert.Equal("Сумма C.O.D.", captions[26]);

            // All three filled rows are read, including the bad one.
            Assert.Equal(3, erm.CellsInterval[1].Values.Count);
            List<string> numbers = new List<string>();
            foreach (List<string> rec in erm.CellsInterval[1].Values)
            {
                int seats;
                // Row 16 fails here, so only two bills are added and they take numbers 001 and
                // 002.
                if (!int.TryParse(rec[10].Trim(), out seats))
                {
                    continue;   // "Количество мест должно быть целым числом": the row is flagged
                }
                // A service is chosen when its cell reads "ДА" after trimming, in any letter case.
                List<ExServiceArticul> ex = flags.Where(f => rec[f.Key].Trim().ToUpper() == "ДА").Select(f => f.Value).ToList();
                double cod = Convert.ToDouble(rec[26].Trim().Replace(".", ","));
                double weight = Convert.ToDouble(rec[13].Trim().Replace(".", ","));
                // The country is found by the name in column C and the region by the name in
                // column D within it.
                Region reg = RegionManager.GetByCountryId(CountryManager.GetByName(rec[2].Trim(), false).ID, false).Find(x => x.Name == rec[3].Trim());
                double initial;
                int min, max;
                Dictionary<ExServiceArticul, double> prices;
                // The dimensions passed are 30, 20 and 10, and COD takes the sum from column AA.
                // The call returns the tariff plus initial, min, max and per-service prices
                // through its out parameters.
                double tarif = ServiceTarifModel.ComputeTarif(r.ClientID, r.PlaceFromID, r.PlaceFromScope, reg.ID, RegionsBindingScope.Region,
                    ServiceModel.GetByName(rec[1].Trim(), false).ID, CargoTypeManager.GetByName(rec[12].Trim(), false).ID, weight, out initial, out min, out max, 0,
                    30, 20, 10, new StringBuilder(), ex, seats, cod, PayTypeManager.GetAll(false).Find(x => x.Name == rec[17].Trim()).ID, out prices);

                // "Добавить накладные" (buttonDoAddBills_Click): a row without a number gets the request's next one.
                int id = BillModel.Add(rec[0].Trim() != string.Empty ? rec[0].Trim() : BillModel.ComputeNewBillIDPub(r), r.ID, reg.ID, RegionsBindingScope.Region, 1,
                    rec[7], rec[6], null, null, null, seats, 30, weight, 20, 10, initial, tarif, min, max, cargo.ID, pay.ID, p.Service,
                    BillModel.GetStartBillStatus(false).ID, rec[5], 0, false, cod, null, null);
                // The template leaves column A empty, so each added bill gets the request's next
                // public number.
                Bill b = BillModel.GetByID(id);
                foreach (ExServiceArticul e in ex)
                {
                    // Each chosen service is stored at the price ComputeTarif worked out for it.
                    BillExServiceModel.Add(b, e, 1, prices[e]);
                }
                numbers.Add(b.IDPub);
                Assert.Equal(2, b.NumberOfSeats);
                Assert.Equal(12.5, b.Weight);
                Assert.Equal(1500, b.CODSumm);
                Assert.Equal(new[] { ExServiceArticul.Pack, ExServiceArticul.COD }, BillExServiceModel.GetByBillID(id).Select(x => x.ExServiceArticul).OrderBy(x => x));
                // With the tariffs from ServiceTariffTests.NewPricedService, C.O.D. on 1500 costs
                // 30, compared to six decimal places.
                Assert.Equal(30, prices[ExServiceArticul.COD], 6);
            }
            // Only the two valid rows produced bills, numbered in the order they were read.
            Assert.Equal(new[] { r.ID.ToString("D6") + "001", r.ID.ToString("D6") + "002" }, numbers);
        }

        [Fact]
        public void CheckPossibleActionFollowsTheStatus()
        {
            List<Role> clerk = new List<Role> { new Role(1, RoleArticul.Storekeeper) };
            Bill fence = NewBill(false);
            // A fence bill may be accepted to store, but not consolidated or delayed.
            Assert.True(BillModel.CheckPossibleAction(fence, BillAvaliableActions.AcceptToStore, clerk));
            Assert.False(BillModel.CheckPossibleAction(fence, BillAvaliableActions.AddInConsolidation, clerk));
            Assert.False(BillModel.CheckPossibleAction(fence, BillAvaliableActions.SetDeliveryDelay, clerk));

            BillModel.AcceptToStore(fence, null, null, false, null, null, 5);
            Bill received = BillModel.GetByID(fence.ID);
            Assert.False(BillModel.CheckPossibleAction(received, BillAvaliableActions.AcceptToStore, clerk));
            Assert.True(BillModel.CheckPossibleAction(received, BillAvaliableActions.AddInConsolidation, clerk));

            BillModel.SetStatus(received, StatusModel.GetByArticul("transitcomplete", StatusScope.Bill), 5, false);
            Bill arrived = BillModel.GetByID(fence.ID);
            // Once the bill is transitcomplete, a storekeeper can delay delivery and set a courier
            // task.
            Assert.True(BillModel.CheckPossibleAction(arrived, BillAvaliableActions.SetDeliveryDelay, clerk));
            Assert.True(BillModel.CheckPossibleAction(arrived, BillAvaliableActions.SetCourierTask, clerk));

            BillModel.SetStatus(arrived, StatusModel.GetByArticul("deliverycomplete", StatusScope.Bill), 5, false);
            Bill done = BillModel.GetByID(fence.ID);
            // Setting deliverycomplete stamps PODDate.
            Assert.NotNull(done.PODDate);
            Assert.False(BillModel.CheckPossibleAction(done, BillAvaliableActions.AddComment, clerk));
            Assert.False(BillModel.CheckPossibleAction(done, BillAvaliableActions.SetTrace, clerk));
            // On a completed bill, a storekeeper can neither comment nor trace, while an
            // administrator may still set a trace.
            Assert.True(BillModel.CheckPossibleAction(done, BillAvaliableActions.SetTrace, new List<Role> { new Role(3, RoleArticul.Administrator) }));
        }
    }
}
