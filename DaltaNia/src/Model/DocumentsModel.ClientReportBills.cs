/*
 * Builds a per-client bill report for a period, either as semicolon-separated text encoded in
 * Windows code page 1251 or by filling an Excel template. Both branches walk the bill list in
 * order and emit one numbered row per bill with the same 37 columns in the same order. Each row is
 * built from the bill itself, the bill's request (cached per RequestID), the last courier task
 * linked to the bill, and a volume-weight constant. The result is a Documents object named after
 * the articul display string plus the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.ExcelWriterClasses;
using DocumentFormat.OpenXml.Spreadsheet;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Expects dict to hold "period", "contragentName", "bills" and "usecsv"; a missing key
        /// throws KeyNotFoundException before any output is built. The articul names the CSV
        /// document and selects the Excel template.
        /// </summary>
        private static Documents CreateClientReportBills(Dictionary<string, object> dict, DocumentTemplatesArticul articul)
        {
            string period = dict["period"].ToString();
            string clientname = dict["contragentName"].ToString();
            // The as cast yields null when the value is not a List<Bill>, and the later foreach
            // then throws.
            List<Bill> bills = dict["bills"] as List<Bill>;
            // Convert.ToBoolean accepts a bool or a "True"/"False" string, and the value chooses
            // between the CSV and template branches.
            bool usecsv = Convert.ToBoolean(dict["usecsv"]);

            if(usecsv)
            {
                // The CSV starts with a period line and a client line, then a header of 37
                // columns. Each data row below must append its values in exactly this order, or
                // the columns shift under the wrong headings.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Период: " + period);
                sb.AppendLine("Клиент: " + clientname);
                sb.Append("п/п;");
                sb.Append("Дата накл.;");
                sb.Append("Накладная №;");
                sb.Append("Номер заявки;");
                sb.Append("Клиент;");
                sb.Append("Проект клиента;");
                sb.Append("Подразделение клиента;");
                sb.Append("Отправитель;");
                sb.Append("Отправитель лицо;");
                sb.Append("Город отправки;");
                sb.Append("Адрес отправки;");
                sb.Append("Получатель;");
                sb.Append("Получатель лицо;");
                sb.Append("Телефон получателя;");
                sb.Append("Город доставки;");
                sb.Append("Адрес доставки;");
                sb.Append("Вес, кг;");
                sb.Append("V вес, кг;");
                sb.Append("Число мест;");
                sb.Append("Габариты LxWxH, см;");
                sb.Append("Вид груза;");
                sb.Append("Объявленная ценность груза;");
                sb.Append("Описание груза;");
                sb.Append("Спец. инструкции;");
                sb.Append("Дата и время доставки (факт.);");
                sb.Append("ФИО Получателя;");
                sb.Append("Дата открытия;");
                sb.Append("Состояние трейса;");
                sb.Append("Код трейса;");
                sb.Append("Описание трейса;");
                sb.Append("Дата;");
                sb.Append("Статус;");
                sb.Append("Форма оплаты;");
                sb.Append("Услуга;");
                sb.Append("Сумма без скидки;");
                sb.Append("Скидка;");
                sb.Append("Сумма со скидкой;");
                sb.Append("\n");

                // Caches each bill's Request by RequestID, so bills that share a request read
                // b.Request only once, on the first bill with that ID.
                Dictionary<int, Request> requests = new Dictionary<int, Request>();

                // Row numbers start at 1 and rise by one per bill, giving the "п/п" column.
                int index = 1;
                foreach(var bill in bills)
                {
                    Bill b = bill;
                    Request request = null;
                    if(!requests.ContainsKey(b.RequestID))
                    {
                        request = b.Request;
                        requests.Add(b.RequestID, request);
                    }
                    else
                    {
                        request = requests[b.RequestID];
                    }

                    sb.Append(index.ToString() + ";");
                    sb.Append(PrepareToCSV(b.AcceptToStoreDateFull) + ";");
                    // Only the CSV branch adds the "№ " prefix; the spreadsheet cell holds the
                    // bare IDPub.
                    sb.Append("№ " + b.IDPub + ";");
                    // The RequestID goes under "Номер заявки", then the client name under "Клиент",
                    // as in the spreadsheet branch.
                    sb.Append(b.RequestID.ToString() + ";");
                    sb.Append(PrepareToCSV(b.ClientName) + ";");
                    // These two empty fields fill the client project and client department
                    // columns, which this report always leaves blank.
                    sb.Append(string.Empty + ";");
                    sb.Append(string.Empty + ";");
                    sb.Append(PrepareToCSV(request.SenderName) + ";");
                    sb.Append(PrepareToCSV(request.ContactName) + ";");
                    sb.Append(PrepareToCSV(b.PlaceFromNameShort) + ";");
                    sb.Append(PrepareToCSV(request.ContactAddress) + ";");
                    sb.Append(PrepareToCSV(b.ContactCompany) + ";");
                    sb.Append(PrepareToCSV(b.ContactName) + ";");
                    sb.Append(b.ContactPhone + ";");
                    sb.Append(PrepareToCSV(b.PlaceToNameShort) + ";");
                    sb.Append(PrepareToCSV(b.ContactAddress) + ";");
                    // Swaps a dot for a comma so the weight uses a comma as decimal separator in
                    // the text file. For example, "2.5" becomes "2,5", and a missing weight prints
                    // as 0.
                    sb.Append(PrepareToCSV((b.Weight ?? 0).ToString().Replace(".", ",")) + ";");
                    // The denominator constant is fetched once per bill, inside the loop, not once
                    // per report.
                    Constants volumeWeightDenominator = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator);
                    double vweight = 0;
                    // Volume weight is width × height × length divided by the constant, and stays
                    // 0 unless all three dimensions are present. For example, 10 × 20 × 30 with a
                    // denominator of 100 gives 6000 / 100 = 6.
                    if(b.Width != null && b.Height != null && b.Length != null)
                    {
                        vweight = (b.Width.Value * b.Height.Value * b.Length.Value) / Convert.ToDouble(volumeWeightDenominator.Value);
                    }                    
                    sb.Append(PrepareToCSV(vweight.ToString().Replace(".", ",")) + ";");
                    sb.Append(PrepareToCSV((b.NumberOfSeats ?? 0).ToString()) + ";");
                    sb.Append(PrepareToCSV(b.SizeStr) + ";");
                    sb.Append(PrepareToCSV(b.CargoTypeName) + ";");
                    sb.Append(PrepareToCSV((b.DeclaredValue ?? 0).ToString()) + ";");
                    sb.Append(PrepareToCSV(b.Description) + ";");
                    sb.Append(PrepareToCSV(b.SpecialInstructions) + ";");

                    string deliveredby = string.Empty;
                    string deliveryDate = string.Empty;

                    // Any failure in this lookup is swallowed, so the delivery columns stay empty
                    // rather than aborting the report.
                    try
                    {
                        List<CourierTask> tasks = CourierTaskModel.GetByObjectID(b.ID, CourierTaskObjectScope.Bill);
                        // Last() takes the final task in the returned list order. On an empty list
                        // it throws InvalidOperationException, which the catch below absorbs.
                        CourierTask task = tasks.Last();
                        if(task != null)
                        {
                            // Recipient name and delivery date come only from a delivery task; the
                            // date is filled only when the task was executed.
                            if(task.IsDelivery)
                            {
                                deliveredby = task.ClientLFP;
                                if(task.ExecutedDate != null)
                                {
                                    deliveryDate = task.ExecutedDateStr;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    sb.Append(PrepareToCSV(deliveryDate) + ";");
                    sb.Append(PrepareToCSV(deliveredby) + ";");

                    string traceDate = string.Empty;
                    string traceName = string.Empty;
                    string traceCode = string.Empty;
                    string traceDescription = string.Empty;

                    // Trace fields are filled only when the status articul equals "TRACE" in any
                    // letter case. For any other status, the four trace columns are written empty.
                    if(b.StatusArticul.ToUpper() == "TRACE")
                    {
                        traceDate = b.TraceDateStr;
                        traceName = b.TraceName;
                        traceDescription = b.TraceDescription;
                    }

                    sb.Append(PrepareToCSV(traceDate) + ";");
                    sb.Append(PrepareToCSV(traceName) + ";");
                    sb.Append(PrepareToCSV(traceCode) + ";");
                    sb.Append(PrepareToCSV(traceDescription) + ";");
                    // The status-change date uses the current culture's short date format with no
                    // time part, and is empty when unset.
                    string setTime = string.Empty;
                    if(b.SetStatusTime != null)
                    {
                        setTime = b.SetStatusTime.Value.ToShortDateString();
                    }
                    sb.Append(PrepareToCSV(setTime) + ";");
                    sb.Append(PrepareToCSV(b.StatusName) + ";");
                    sb.Append(PrepareToCSV(b.PayTypeName) + ";");
                    sb.Append(PrepareToCSV(b.ServiceName) + ";");
                    // N2 renders two decimals with the current culture's separators, e.g. 1234.5
                    // as "1,234.50" under invariant culture. Missing prices print as 0.00.
                    sb.Append(PrepareToCSV((b.InitialPrice ?? 0).ToString("N2")) + ";");
                    sb.Append(PrepareToCSV(b.Discount.ToString("N2")) + ";");
                    sb.Append(PrepareToCSV((b.DiscountPrice ?? 0).ToString("N2")) + ";");
                    sb.Append("\n");
                    index++;
                }

                // The whole text is encoded in code page 1251 so Cyrillic headers and values
                // become single-byte characters.
                byte[] data = Encoding.GetEncoding(1251).GetBytes(sb.ToString());
                DateTime dt = DateTime.Now;
                string artDisplay = DocumentTemplatesManager.GetArticulStrDisplay(articul);
                // Date and time parts are not zero-padded, so 9:05 on the fifth of a month yields
                // "-5 9-5" at the end of the name.
                string docName = artDisplay + " от " + dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + "-" + dt.Minute;
                // CSV output gets id 0, the CourierTask scope, the CSV file type and an empty
                // description.
                Documents doc = new Documents(articul, 0, DocumentTemplatesScope.CourierTask, data, DocumentTemplatesFileType.CSV, docName, string.Empty);
                return doc;
            }
            else
            {
                // The template stored for the articul supplies the workbook bytes, file type and
                // description used for the result.
                DocumentTemplates templ = DocumentTemplatesModel.GetByArticul(articul);
                ExcelWriterManager excelMan = new ExcelWriterManager(templ.FileData);

                // The period and client name go into single named placeholders "Period" and
                // "ClientName" rather than into table rows.
                TemplateCell tc1 = new TemplateCell(period, null);
                TemplateCell tc2 = new TemplateCell(clientname, null);

                excelMan.AddCell("Period", tc1);
                excelMan.AddCell("ClientName", tc2);

                // Same per-request cache as in the CSV branch.
                Dictionary<int, Request> requests = new Dictionary<int, Request>();

                int index = 1;
                foreach(var bill in bills)
                {
                    Bill b = bill;
                    Request request = null;
                    if(!requests.ContainsKey(b.RequestID))
                    {
                        request = b.Request;
                        requests.Add(b.RequestID, request);
                    }
                    else
                    {
                        request = requests[b.RequestID];
                    }

                    // Each cell is pinned to a column letter, A through AK, matching the CSV
                    // column order one-to-one. Cells given CellValues.Number are written as
                    // numbers; cells given null are written with no explicit type.
                    TemplateCell tc3 = new TemplateCell(index.ToString(), CellValues.Number, "A");
                    TemplateCell tc4 = new TemplateCell(b.AcceptToStoreDateFull, null, "B");
                    TemplateCell tc5 = new TemplateCell(b.IDPub, null, "C");
                    TemplateCell tc6 = new TemplateCell(b.RequestID.ToString(), CellValues.Number, "D");
                    TemplateCell tc7 = new TemplateCell(b.ClientName, null, "E");
                    TemplateCell tc8 = new TemplateCell(string.Empty, null, "F");
                    TemplateCell tc9 = new TemplateCell(string.Empty, null, "G");
                    TemplateCell tc10 = new TemplateCell(request.SenderName, null, "H");
                    TemplateCell tc11 = new TemplateCell(request.ContactName, null, "I");
                    TemplateCell tc12 = new TemplateCell(b.PlaceFromNameShort, null, "J");
                    TemplateCell tc13 = new TemplateCell(request.ContactAddress, null, "K");
                    TemplateCell tc14 = new TemplateCell(b.ContactCompany, null, "L");
                    TemplateCell tc15 = new TemplateCell(b.ContactName, null, "M");
                    TemplateCell tc16 = new TemplateCell(b.ContactPhone, null, "N");
                    TemplateCell tc17 = new TemplateCell(b.PlaceToNameShort, null, "O");
                    TemplateCell tc18 = new TemplateCell(b.ContactAddress, null, "P");
                    // Here the swap runs the other way, from comma to dot. A culture such as
                    // Russian prints "2,5", and the numeric cell needs "2.5".
                    TemplateCell tc19 = new TemplateCell((b.Weight ?? 0).ToString().Replace(",", "."), CellValues.Number, "Q");
                    Constants volumeWeightDenominator = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator);
                    double vweight = 0;
                    if (b.Width != null && b.Height != null && b.Length != null)
                    {
                        vweight = (b.Width.Value * b.Height.Value * b.Length.Value) / Convert.ToDouble(volumeWeightDenominator.Value);
                    }
                    TemplateCell tc20 = new TemplateCell(vweight.ToString().Replace(",", "."), CellValues.Number, "R");
                    TemplateCell tc21 = new TemplateCell((b.NumberOfSeats ?? 0).ToString(), CellValues.Number, "S");
                    TemplateCell tc22 = new TemplateCell(b.SizeStr, null, "T");
                    TemplateCell tc23 = new TemplateCell(b.CargoTypeName, null, "U");
                    // Declared value is a numeric cell with dot decimals, while the CSV branch
                    // writes the raw ToString result.
                    TemplateCell tc24 = new TemplateCell((b.DeclaredValue ?? 0).ToString().Replace(",", "."), CellValues.Number, "V");
                    TemplateCell tc25 = new TemplateCell(b.Description, null, "W");
                    TemplateCell tc26 = new TemplateCell(b.SpecialInstructions, null, "X");

                    string deliveredby = string.Empty;
                    string deliveryDate = string.Empty;

                    // Same last-task lookup as the CSV branch, with failures likewise leaving both
                    // delivery cells empty.
                    try
                    {
                        List<CourierTask> tasks = CourierTaskModel.GetByObjectID(b.ID, CourierTaskObjectScope.Bill);
                        CourierTask task = tasks.Last();
                        if (task != null)
                        {
                            if (task.IsDelivery)
                            {
                                deliveredby = task.ClientLFP;
                                if (task.ExecutedDate != null)
                                {
                                    deliveryDate = task.ExecutedDateStr;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    TemplateCell tc27 = new TemplateCell(deliveryDate, null, "Y");
                    TemplateCell tc28 = new TemplateCell(deliveredby, null, "Z");

                    string traceDate = string.Empty;
                    string traceName = string.Empty;
                    string traceCode = string.Empty;
                    string traceDescription = string.Empty;
                    if(b.StatusArticul.ToUpper() == "TRACE")
                    {
                        traceDate = b.TraceDateStr;
                        traceName = b.TraceName;
                        traceDescription = b.TraceDescription;
                    }

                    TemplateCell tc29 = new TemplateCell(traceDate, null, "AA");
                    TemplateCell tc30 = new TemplateCell(traceName, null, "AB");
                    TemplateCell tc31 = new TemplateCell(traceCode, null, "AC");
                    TemplateCell tc32 = new TemplateCell(traceDescription, null, "AD");
                    string setTime = string.Empty;
                    if(b.SetStatusTime != null)
                    {
                        setTime = b.SetStatusTime.Value.ToShortDateString();
                    }
                    TemplateCell tc33 = new TemplateCell(setTime, null, "AE");
                    TemplateCell tc34 = new TemplateCell(b.StatusName, null, "AF");
                    TemplateCell tc35 = new TemplateCell(b.PayTypeName, null, "AG");
                    TemplateCell tc36 = new TemplateCell(b.ServiceName, null, "AH");
                    // Unlike weight and declared value, prices are passed as N2 text with no
                    // numeric cell type, so group separators stay in the cell text.
                    TemplateCell tc37 = new TemplateCell((b.InitialPrice ?? 0).ToString("N2"), null, "AI");
                    TemplateCell tc38 = new TemplateCell(b.Discount.ToString("N2"), null, "AJ");
                    TemplateCell tc39 = new TemplateCell((b.DiscountPrice ?? 0).ToString("N2"), null, "AK");

                    List<TemplateCell> cells = new List<TemplateCell>();
                    cells.Add(tc3);
                    cells.Add(tc4);
                    cells.Add(tc5);
                    cells.Add(tc6);
                    cells.Add(tc7);
                    cells.Add(tc8);
                    cells.Add(tc9);
                    cells.Add(tc10);
                    cells.Add(tc11);
                    cells.Add(tc12);
                    cells.Add(tc13);
                    cells.Add(tc14);
                    cells.Add(tc15);
                    cells.Add(tc16);
                    cells.Add(tc17);
                    cells.Add(tc18);
                    cells.Add(tc19);
                    cells.Add(tc20);
                    cells.Add(tc21);
                    cells.Add(tc22);
                    cells.Add(tc23);
                    cells.Add(tc24);
                    cells.Add(tc25);
                    cells.Add(tc26);
                    cells.Add(tc27);
                    cells.Add(tc28);
                    cells.Add(tc29);
                    cells.Add(tc30);
                    cells.Add(tc31);
                    cells.Add(tc32);
                    cells.Add(tc33);
                    cells.Add(tc34);
                    cells.Add(tc35);
                    cells.Add(tc36);
                    cells.Add(tc37);
                    cells.Add(tc38);
                    cells.Add(tc39);

                    // The row holds the 37 cells in column order, and each bill appends one row to
                    // the template's "Table" region in loop order.
                    TemplateRow tr = new TemplateRow(cells, false);
                    excelMan.AddRow("Table", tr);
                    index++;
                }

                // Parse is called only after all named cells and rows are added, and it returns
                // the filled workbook bytes.
                byte[] file = excelMan.Parse();
                DateTime dt = DateTime.Now;
                string artDisplay = DocumentTemplatesManager.GetArticulStrDisplay(articul);
                string docName = artDisplay + " от " + dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + "-" + dt.Minute;
                // The template's file type and description carry over to the generated document,
                // which again gets id 0 and the CourierTask scope.
                Documents doc = new Documents(articul, 0, DocumentTemplatesScope.CourierTask, file, templ.FileType, docName, templ.Description);
                return doc;
            }
        }
    }
}
