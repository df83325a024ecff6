/*
 * Covers the reference tables that other code reads: streets and houses keyed by SSFID guids,
 * cargo, payment and route types, statuses, traces, constants, the SLA calendar, companies,
 * document templates, the call log and scheduled tasks. Most tests create rows with GUID-based
 * names and random positions, years or object ids to avoid clashes, then check add, update, delete
 * and lookups. Other tests assert on rows shipped with the database, looked up by fixed articuls:
 * payment types, status articuls per scope, a trace per scope, constants and scheduled tasks. The
 * log test reads the Log table with plain SQL to see what LogManager.Add wrote.
 */
using System;
using System.Drawing;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Streets and houses, cargo/pay/route types, statuses, traces, constants, SLA, companies,
    /// document templates, the call log and the scheduled tasks, against MariaDB.</summary>
    public class ReferenceDataTests
    {
        /// <summary>
        /// Shared across tests and locked in RandomNumber, because Random is not thread-safe.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// Returns a value from min to max - 1, since the upper bound of Next is exclusive.
        /// </summary>
        static int RandomNumber(int min, int max)
        {
            lock (random) return random.Next(min, max);
        }

        [Fact]
        public void StreetsAndHousesLookupBySsfidAndStreet()
        {
            Guid streetSsfid = Guid.NewGuid();
            string name = PlacesTests.Unique("Улица");
            StreetsAndHousesModel.StreetsAdd(name, "ул", "77000000000", streetSsfid, 1);
            // The SSFID is a new guid, so the lookup can only return the street just added.
            Streets street = StreetsAndHousesModel.StreetsGetBySSFID(streetSsfid);
            Assert.Equal(name, street.Name);
            Assert.Equal(streetSsfid, StreetsAndHousesModel.StreetsGetByID(street.ID).SSFID);
            Assert.Contains(StreetsAndHousesModel.StreetsGetAll(), s => s.ID == street.ID);

            Guid houseSsfid = Guid.NewGuid();
            StreetsAndHousesModel.HousesAdd(street.ID, houseSsfid, "12", "2", "1");
            // Single(), because the street is new and has only the house added on the line above.
            Houses house = StreetsAndHousesModel.HousesGetByStreetID(street.ID).Single();
            Assert.Equal(houseSsfid, house.SSFID);
            Assert.Equal("12", StreetsAndHousesModel.HousesGetBySSFID(houseSsfid).Number);
            Assert.Equal(street.ID, StreetsAndHousesModel.HousesGetByID(house.ID).StreetID);
        }

        [Fact]
        public void CargoTypeAddEditDeleteFindByNameAndPosition()
        {
            string name = PlacesTests.Unique("Груз");
            // A large random position, so GetByPosition finds this row and GetMaxPosition is at
            // least this value.
            int position = RandomNumber(100000, 1000000000);
            CargoTypeManager.Add(name, true, position, false, 1);
            CargoType c = CargoTypeManager.GetByName(name, false);
            Assert.True(c.HaveWeight);
            Assert.Equal(c.ID, CargoTypeManager.GetByPosition(position, false).ID);
            Assert.True(CargoTypeManager.GetMaxPosition(false) >= position);

            CargoTypeManager.Upd(c.ID, name + "2", false, position, null, true, 1);
            CargoType edited = CargoTypeManager.GetById(c.ID, false);
            Assert.Equal(name + "2", edited.Name);
            Assert.False(edited.HaveWeight);
            Assert.Contains(CargoTypeManager.GetAll(false), x => x.ID == c.ID);

            // Del takes no user. Afterwards the row is hidden from lookups by id, by name and in
            // the list unless deleted rows are asked for.
            CargoTypeManager.Del(c.ID);
            Assert.Null(CargoTypeManager.GetById(c.ID, false));
            Assert.Null(CargoTypeManager.GetByName(name + "2", false));
            Assert.NotNull(CargoTypeManager.GetById(c.ID, true).DeleteDate);
            Assert.DoesNotContain(CargoTypeManager.GetAll(false), x => x.ID == c.ID);
            Assert.Contains(CargoTypeManager.GetAll(true), x => x.ID == c.ID);
        }

        [Fact]
        public void PayTypeAndRouteTypeAddEditDeleteByArticul()
        {
            string articul = PlacesTests.Unique("pay");
            PayTypeManager.Add("Оплата " + articul, articul, false, 1);
            PayType p = PayTypeManager.GetByArticul(articul, false);
            // Renames the type and makes it the default. The null leaves it undeleted.
            PayTypeManager.Upd(p.ID, "Новая", true, null, 1);
            Assert.Equal("Новая", PayTypeManager.GetById(p.ID, false).Name);
            Assert.True(PayTypeManager.GetById(p.ID, false).IsDefault);
            // Passing a delete date here deletes the payment type: lookups with false no longer
            // find it, while GetAll(true) still lists it.
            PayTypeManager.Upd(p.ID, "Новая", true, DateTime.Now, 1);
            Assert.Null(PayTypeManager.GetByArticul(articul, false));
            Assert.DoesNotContain(PayTypeManager.GetAll(false), x => x.ID == p.ID);
            Assert.Contains(PayTypeManager.GetAll(true), x => x.ID == p.ID);

            string route = PlacesTests.Unique("route");
            RouteTypeManager.Add("Маршрут " + route, route, false, 1);
            RouteType r = RouteTypeManager.GetByArticul(route, false);
            RouteTypeManager.Upd(r.ID, "Авиа", false, null, 1);
            Assert.Equal("Авиа", RouteTypeManager.GetById(r.ID, false).Name);
            Assert.Contains(RouteTypeManager.GetAll(false), x => x.ID == r.ID);
            // Route types are deleted the same way, by an update with a delete date.
            RouteTypeManager.Upd(r.ID, "Авиа", false, DateTime.Now, 1);
            Assert.Null(RouteTypeManager.GetById(r.ID, false));
            Assert.NotNull(RouteTypeManager.GetById(r.ID, true));
        }

        [Fact]
        public void PayTypesTheDocumentsCompareWithAreShipped()
        {
            // These articuls must match the shipped rows letter for letter, "PayByReciver"
            // included.
            Assert.NotNull(PayTypeManager.GetByArticul("PayBySender", false));
            Assert.NotNull(PayTypeManager.GetByArticul("PayByReciver", false));
        }

        [Fact]
        public void StatusesByScopeArticulAndId()
        {
            string articul = PlacesTests.Unique("st");
            StatusModel.Add("Статус " + articul, articul, true, Color.Red, false, StatusScope.Invoice, 1);
            Status s = StatusModel.GetByArticul(articul, StatusScope.Invoice);
            Assert.Equal(Color.Red.Name, s.Color.Name);
            // Articul lookups are per scope: the articul saved under Invoice is not found under
            // Bill.
            Assert.Null(StatusModel.GetByArticul(articul, StatusScope.Bill));
            Assert.Contains(StatusModel.GetByScope(StatusScope.Invoice), x => x.ID == s.ID);
            Assert.DoesNotContain(StatusModel.GetByScope(StatusScope.Request), x => x.ID == s.ID);

            // A custom colour is stored under its hex name and read back as the same colour.
            StatusModel.Upd(s.ID, "Другой", articul, false, Color.FromArgb(18, 52, 86), true, StatusScope.Invoice, 1);
            Status edited = StatusModel.GetByID(s.ID);
            // Compared by ARGB value because Color.Equals also compares how a colour was made, so
            // a colour read back from storage need not equal the one passed in even when the
            // components match.
            Assert.Equal(Color.FromArgb(18, 52, 86).ToArgb(), edited.Color.ToArgb());
            Assert.Equal("Другой", edited.Name);
            Assert.False(edited.IsActive);
            Assert.True(edited.IsTrace);
            Assert.Contains(StatusModel.GetAll(), x => x.ID == s.ID);
        }

        [Theory]
        [InlineData(StatusScope.Request, "create execute close closed trace closewithtrace")]
        [InlineData(StatusScope.Bill, "received fence consolidation transit transitcomplete delivery deliverycomplete deliverydelay deliveryexpired trace closewithtrace")]
        [InlineData(StatusScope.Consolidation, "create selectroute transit closed trace closewithtrace")]
        [InlineData(StatusScope.Invoice, "create accepttoexecution trace closewithtrace")]
        [InlineData(StatusScope.AgentInvoice, "trace accepttoexecution")]
        public void EveryStatusArticulTheCodeNamesIsShippedInItsScope(StatusScope scope, string articuls)
        {
            // Each InlineData row lists, separated by spaces, the articuls of one scope that must
            // exist in that scope.
            foreach (string articul in articuls.Split(' '))
            {
                Status s = StatusModel.GetByArticul(articul, scope);
                Assert.True(s != null, articul);
                Assert.Equal(scope, s.Scope);
                // Only "trace" may be both active and a trace status. "closewithtrace", for
                // example, must not be both.
                Assert.Equal(articul == "trace", s.IsActive && s.IsTrace);
            }
            // "deliverycomplete" must also be inactive.
            Assert.False(StatusModel.GetByArticul("deliverycomplete", StatusScope.Bill).IsActive);
        }

        [Fact]
        public void NonManagersSeeOnlyTheThreeOperationalBillStatusesInOrder()
        {
            // With false, GetByScope returns exactly these three bill statuses in this order. With
            // true it returns more than three.
            Assert.Equal(new[] { "delivery", "transitcomplete", "deliverydelay" },
                StatusModel.GetByScope(StatusScope.Bill, false).Select(s => s.Articul));
            Assert.True(StatusModel.GetByScope(StatusScope.Bill, true).Count > 3);
        }

        [Fact]
        public void TraceAddEditDeleteAndListByScope()
        {
            string name = PlacesTests.Unique("Трэйс");
            TraceModel.Add(TraceScope.Consolidation, name, "", true, 1);
            Trace t = TraceModel.GetByScope(TraceScope.Consolidation, true).Single(x => x.Name == name);
            // An empty description reads back as an empty string, not null.
            Assert.Equal(string.Empty, t.Description);
            Assert.Equal(0, t.CountTracedObjects);
            Assert.DoesNotContain(TraceModel.GetByScope(TraceScope.Bill, false), x => x.ID == t.ID);

            // Setting the trace inactive hides it from the lookups called with true and keeps it
            // in those called with false, so true filters to active traces only.
            TraceModel.Upd(t.ID, TraceScope.Consolidation, name, "Описание", false, 1);
            Assert.Equal("Описание", TraceModel.GetByID(t.ID).Description);
            Assert.DoesNotContain(TraceModel.GetByScope(TraceScope.Consolidation, true), x => x.ID == t.ID);
            Assert.Contains(TraceModel.GetByScope(TraceScope.Consolidation, false), x => x.ID == t.ID);
            Assert.DoesNotContain(TraceModel.GetAll(true), x => x.ID == t.ID);
            Assert.Contains(TraceModel.GetAll(false), x => x.ID == t.ID);

            TraceModel.Del(t.ID, 1);
            // After Del the trace is not found by id at all.
            Assert.Null(TraceModel.GetByID(t.ID));
        }

        [Fact]
        public void ATraceInUseCountsItsObjectsAndCannotBeDeleted()
        {
            int regionId;
            int requestId = RequestTests.NewRequest(RequestTests.NewCity(out regionId), RequestTests.UniqueId());
            string name = PlacesTests.Unique("Трэйс");
            TraceModel.Add(TraceScope.Request, name, "", true, 1);
            Trace t = TraceModel.GetByScope(TraceScope.Request, true).Single(x => x.Name == name);
            // A trace that no object uses can be deleted. Once one request is traced to it, its
            // count is 1 and CanDelete turns false.
            Assert.True(t.CanDelete);

            RequestModel.SetTrace(requestId, t.ID, "потерян", 1);
            Assert.Equal(1, TraceModel.GetByID(t.ID).CountTracedObjects);
            Assert.False(TraceModel.GetAll(true).Single(x => x.ID == t.ID).CanDelete);
        }

        [Fact]
        public void EachTraceScopeListsAShippedTrace()
        {
            // Every value of TraceScope must have at least one active trace, because the other
            // test classes take the first one with First().
            foreach (TraceScope scope in Enum.GetValues(typeof(TraceScope)))
                Assert.NotEmpty(TraceModel.GetByScope(scope, true));
        }

        [Fact]
        public void ConstantsByArticulAndByObject()
        {
            // The constant's value is stored as a string.
            Assert.Equal("5000", ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator).Value);
            foreach (ConstantsArticul a in new[] { ConstantsArticul.DefaultDeclaredValue, ConstantsArticul.MaxBillDeliveryDelayStatusTime,
                ConstantsArticul.MaxRequestFenceTime, ConstantsArticul.DefaultDeliveryTimesServiceID })
                Assert.Equal(a, ConstantsModel.GetByArticul(a).Articul);

            // A random object id, so the scope-and-object lookup sees only the row this test adds.
            int contragentId = RandomNumber(100000000, int.MaxValue);
            ConstantsModel.Add(ConstantsArticul.ContragentPrintDoubleBill, "1", ConstantsScope.Contragent, contragentId, 1);
            Constants c = ConstantsModel.GetByScopeAndObjectID(ConstantsScope.Contragent, contragentId).Single();
            Assert.Equal(ConstantsArticul.ContragentPrintDoubleBill, c.Articul);
            ConstantsModel.Upd(c.ID, ConstantsArticul.ContragentPrintDoubleBill, "0", ConstantsScope.Contragent, contragentId, 1);
            Assert.Equal("0", ConstantsModel.GetByID(c.ID).Value);
            ConstantsModel.Del(c.ID, 1);
            Assert.Empty(ConstantsModel.GetByScopeAndObjectID(ConstantsScope.Contragent, contragentId));
        }

        [Fact]
        public void SlaByYearDateAndAllYears()
        {
            // A year from 3000 to 8999, far from real calendar rows, so GetByYear sees only this
            // test's two entries unless another run drew the same year.
            int year = RandomNumber(3000, 9000);
            SLAManager.Add(new DateTime(year, 3, 15, 14, 30, 0), true, "Праздник", 1);
            SLAManager.Add(new DateTime(year, 1, 2), false, "Будни", 1);
            // Listed by date: 2 January comes before 15 March, although it was added second.
            Assert.Equal(new[] { "Будни", "Праздник" }, SLAManager.GetByYear(year).Select(s => s.Name));
            Assert.Contains(year, SLAManager.GetAllYears());

            // A date with no time finds the entry that was added at 14:30.
            SLA holiday = SLAManager.GetByCalendarDate(new DateTime(year, 3, 15));
            Assert.True(holiday.IsHoliday);
            // Read as seconds, 86399 is 24 × 3600 − 1. The entry therefore spans its whole day
            // even though it was added at 14:30.
            Assert.Equal(86399, holiday.EndInterval - holiday.StartInterval);
            SLAManager.Upd(holiday.ID, new DateTime(year, 3, 16), false, "Перенос", 1);
            Assert.Equal("Перенос", SLAManager.GetByID(holiday.ID).Name);
            // After the move to the 16th, the 15th has no entry.
            Assert.Null(SLAManager.GetByCalendarDate(new DateTime(year, 3, 15)));
            SLAManager.Del(holiday.ID, 1);
            // Only the 2 January entry is left for the year.
            Assert.Single(SLAManager.GetByYear(year));
        }

        [Fact]
        public void CompanyAddEditDeleteAndList()
        {
            string name = PlacesTests.Unique("ООО ");
            int position = RandomNumber(100000, 1000000000);
            CompanyManager.Add(name, "Офис", "Адрес", "Директор", "1", "2", "3", "7700", "770", "OK", "NACE", "PA", "CA", "044", position, false, 1);
            Company c = CompanyManager.GetByName(name, false);
            Assert.Equal("7700", c.INN);
            Assert.Equal(c.ID, CompanyManager.GetByPosition(position, false).ID);
            Assert.True(CompanyManager.GetMaxPosition(false) >= position);

            CompanyManager.Upd(c.ID, name, "Офис2", "Адрес", "Директор", "1", "2", "3", "7700", "770", "OK", "NACE", "PA", "CA", "044", position, null, true, 1);
            // After Upd, RegisteredOffice holds the second argument that was changed, "Офис2".
            Assert.Equal("Офис2", CompanyManager.GetById(c.ID, false).RegisteredOffice);
            Assert.Contains(CompanyManager.GetAll(false), x => x.ID == c.ID);

            // Del hides the company from lookups without deleted rows, but GetAll(true) still
            // lists it.
            CompanyManager.Del(c.ID, 1);
            Assert.Null(CompanyManager.GetById(c.ID, false));
            Assert.DoesNotContain(CompanyManager.GetAll(false), x => x.ID == c.ID);
            Assert.Contains(CompanyManager.GetAll(true), x => x.ID == c.ID);
        }

        [Fact]
        public void DocumentTemplateAddUpdateDeleteByArticulScopeAndId()
        {
            string description = PlacesTests.Unique("Шаблон");
            byte[] data = { 1, 2, 3 };
            DocumentTemplatesModel.Add(description, DocumentTemplatesArticul.CalculatorReport, DocumentTemplatesScope.Other,
                DocumentTemplatesFileType.Excel, data, 1);
            DocumentTemplates t = DocumentTemplatesModel.GetByArticul(DocumentTemplatesArticul.CalculatorReport);
            Assert.Equal(description, t.Description);
            // Assert.Equal compares the two byte arrays element by element.
            Assert.Equal(data, t.FileData);
            Assert.Contains(DocumentTemplatesModel.GetByScope(DocumentTemplatesScope.Other), x => x.ID == t.ID);
            Assert.DoesNotContain(DocumentTemplatesModel.GetByScope(DocumentTemplatesScope.Bill), x => x.ID == t.ID);

            // Upd replaces both the file type and the file data.
            DocumentTemplatesModel.Upd(t.ID, description, DocumentTemplatesArticul.CalculatorReport, DocumentTemplatesScope.Other,
                DocumentTemplatesFileType.Word, new byte[] { 9 }, 1);
            DocumentTemplates edited = DocumentTemplatesModel.GetByID(t.ID);
            Assert.Equal(DocumentTemplatesFileType.Word, edited.FileType);
            Assert.Equal(new byte[] { 9 }, edited.FileData);

            // After Del the template is not found by id and is gone from GetAll.
            DocumentTemplatesModel.Del(t.ID, 1);
            Assert.Null(DocumentTemplatesModel.GetByID(t.ID));
            Assert.DoesNotContain(DocumentTemplatesModel.GetAll(), x => x.ID == t.ID);
        }

        [Fact]
        public void LogAddWritesTheMessageAndUser()
        {
            string message = PlacesTests.Unique("Вызов");
            LogManager.Add(message, 42);
            // The second message starts with the first, so the LIKE prefix query below matches
            // both rows. It is written with no user.
            LogManager.Add(message + "без автора", null);
            // ORDER BY ID returns the rows in insertion order: first the one with user 42, then
            // the one whose UserID is NULL.
            using (var conn = new System.Data.SqlClient.SqlConnection(DaltaNia.Utils.SqlFunctions.GetConnString()))
            using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT UserID FROM Log WHERE Message LIKE CONCAT(@m, '%') ORDER BY ID", conn))
            {
                conn.Open();
                DaltaNia.Utils.SqlFunctions.SetParam(cmd, "@m", message);
                var reader = cmd.ExecuteReader();
                Assert.True(reader.Read());
                Assert.Equal(42, reader.GetInt32(0));
                Assert.True(reader.Read());
                Assert.True(reader.IsDBNull(0));
            }
        }

        [Fact]
        public void ScheduledTasksListEachTaskAndExecuteMarksTheLastRun()
        {
            var tasks = SheduledTasksModel.GetAll();
            // Single(), because each articul must appear exactly once among the shipped tasks.
            SheduledTasks close = tasks.Single(t => t.Articul == SheduledTasksArticul.CloseBills);
            Assert.Single(tasks, t => t.Articul == SheduledTasksArticul.BillsDeliveryExpired);

            SheduledTasksModel.Execute(close.ID);
            SheduledTasks run = SheduledTasksModel.GetAll().Single(t => t.ID == close.ID);
            // Execute stores the time of the run, so the last run must be within five minutes of
            // now.
            Assert.True(run.LastExecuteDate.HasValue && (DateTime.Now - run.LastExecuteDate.Value).TotalMinutes < 5);
            // A task that has just run is not yet due to run again.
            Assert.False(SheduledTasksModel.IsNeedToExecute(run));
        }
    }
}
