/*
 * Generates two kinds of documents for DocumentsModel: a courier routing sheet built from an Excel
 * template, and a report on bills sent to an agent, either as semicolon-separated CSV text or from
 * an Excel template. Both methods read their inputs from a string-keyed dictionary. They fill an
 * ExcelWriterManager with TemplateCell and TemplateRow values, or a StringBuilder in the CSV case,
 * and then turn that into a byte array. The bytes are wrapped in a Documents object named from the
 * articul display string plus the current local time. With ExcelWriterManager, every AddCell and
 * AddRow call comes before Parse, which produces the final bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PostSharp.Aspects;

using DaltaNia.Data;
using DaltaNia.Manager;
using System.Data;
using DaltaNia.ExcelWriterClasses;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Builds the routing sheet from the keys "Tasks", "Author", "Basis" and "Office". A
        /// missing key throws KeyNotFoundException from the dictionary indexer, and a null Author,
        /// Basis or Office value fails on ToString. The task list must be non-null, non-empty and
        /// belong to a single courier; otherwise a plain Exception is thrown.
        /// </summary>
        private static Documents CreateCourierTaskRoutingSheetFence(Dictionary<string, object> dict, DocumentTemplatesArticul articul)
        {
            // The as cast gives null when the value is not a List<CourierTask>, which leads to the
            // "task list not passed" exception at the end of the method.
            List<CourierTask> tasks = dict["Tasks"] as List<CourierTask>;
            String author = dict["Author"].ToString();
            String basis = dict["Basis"].ToString();
            String office = dict["Office"].ToString();

            if (tasks != null)
            {
                // Grouping by CourierID and requiring exactly one group makes every task share one
                // courier. For example, IDs 5, 5, 7 form two groups and throw. An empty list also
                // lands in the same "only one courier" exception, because Count > 0 fails first.
                if (tasks.Count > 0 && tasks.GroupBy(p => p.CourierID).Count() == 1)
                {
                    // Taking the courier from the first task is valid only because of the
                    // single-courier check above. It supplies the name cells and the barcode value
                    // below.
                    Courier c = tasks[0].Courier;
                    DocumentTemplatesScope scope = DocumentTemplatesScope.CourierTask;
                    DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
                    ExcelWriterManager man = new ExcelWriterManager(template.FileData);
                    // n is the 1-based sequence number written to column A. The two totals grow
                    // only from tasks whose seats or weight are non-null.
                    int n = 1;
                    double total_weight = 0;
                    int total_number = 0;
                    foreach (CourierTask item in tasks)
                    {
                        // Columns B, E and J each get two cells that differ only in the fourth
                        // argument (0 and 1), so one task fills more than one cell in those
                        // columns. Column A also carries extra trailing arguments.
                        TemplateCell cell_num = new TemplateCell(n.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A", 0, null, 2);
                        TemplateCell cell_obj_id = new TemplateCell(item.ObjectID.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "B", 0, 3, null);
                        TemplateCell cell_hp = new TemplateCell(item.IsHighPriorityString, null, "B", 1);
                        String str_seats = String.Empty;
                        // A task without a seat count gets an empty cell and adds nothing to
                        // total_number.
                        if (item.NumberOfSeats != null)
                        {
                            str_seats = item.NumberOfSeats.ToString();
                            total_number += item.NumberOfSeats.Value;
                        }
                        TemplateCell cell_seats = new TemplateCell(str_seats, DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "C", 1);
                        String str_weight = String.Empty;
                        if (item.Weight != null)
                        {
                            // double.ToString follows the current culture, so a comma separator is
                            // changed to a dot for the Number cell. For example, "2,5" becomes
                            // "2.5".
                            str_weight = item.Weight.Value.ToString().Replace(",", ".");
                            total_weight += item.Weight.Value;
                        }
                        TemplateCell cell_weight = new TemplateCell(str_weight, DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "D", 1);
                        TemplateCell cell_comp = new TemplateCell(item.ContactCompany, null, "E", 0);
                        TemplateCell cell_name = new TemplateCell(item.ContactName, null, "F", 0);
                        TemplateCell cell_place = new TemplateCell(item.PlaceName, null, "G", 0);
                        String str_pay = String.Empty;
                        if (item.PaySumm != null)
                        {
                            // The pay sum is written as a text cell (null type) in the culture's
                            // own format, with no separator replacement.
                            str_pay = item.PaySumm.Value.ToString();
                        }
                        TemplateCell cell_pay = new TemplateCell(str_pay, null, "H", 0);
                        TemplateCell cell_address = new TemplateCell(item.Address, null, "E", 1, 4, null);
                        // Description and phone share one cell, separated by a newline and a
                        // "тел.:" label. A null Description or ContactPhone concatenates as an
                        // empty string.
                        TemplateCell cell_desc = new TemplateCell(item.Description + "\n тел.:" + item.ContactPhone, null, "I", 0, null, 2);
                        TemplateCell cell_date = new TemplateCell(item.ExecutionDateStr_DateOnly, null, "J", 0);
                        TemplateCell cell_time = new TemplateCell(item.ExecutionDateStr_TimeOnly, null, "J", 1);

                        List<TemplateCell> list_cells = new List<TemplateCell>();
                        list_cells.Add(cell_num);
                        list_cells.Add(cell_obj_id);
                        list_cells.Add(cell_hp);
                        list_cells.Add(cell_seats);
                        list_cells.Add(cell_weight);
                        list_cells.Add(cell_comp);
                        list_cells.Add(cell_name);
                        list_cells.Add(cell_place);
                        list_cells.Add(cell_pay);
                        list_cells.Add(cell_address);
                        list_cells.Add(cell_desc);
                        list_cells.Add(cell_date);
                        list_cells.Add(cell_time);

                        // Rows are appended to the "DeliveryTable" region in the order the tasks
                        // appear in the list.
                        man.AddRow("DeliveryTable", new TemplateRow(list_cells, false));
                        ++n;
                    }

                    // The single-value cells are set after the loop because the totals are only
                    // complete once every task has been visited. The courier's LFP appears in both
                    // the top and bottom cells.
                    man.AddCell("CourierTop", new TemplateCell(c.LFP, null));
                    man.AddCell("CourierBottom", new TemplateCell(c.LFP, null));
                    // For example, tasks weighing 1.5 and 2 and a task with null weight give
                    // "3.5", and seats of null and 3 give 3.
                    man.AddCell("TotalWeight", new TemplateCell(total_weight.ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number));
                    man.AddCell("TotalNumberOfSeats", new TemplateCell(total_number.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number));
                    // BillCount counts every task, including tasks whose weight or seats were
                    // skipped in the totals.
                    man.AddCell("BillCount", new TemplateCell(tasks.Count().ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number));
                    man.AddCell("Author", new TemplateCell(author, null));
                    man.AddCell("Basis", new TemplateCell(basis, null));
                    man.AddCell("Office", new TemplateCell(office, null));
                    // The barcode cell receives the courier's PrintID marked as a Number cell.
                    man.AddCell("BarCode", new TemplateCell(c.PrintID, DocumentFormat.OpenXml.Spreadsheet.CellValues.Number));
                    man.AddCell("CreateDate", new TemplateCell(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(), null));


                    // Parse turns the template and all added cells and rows into the output file
                    // bytes.
                    byte[] buffer = man.Parse();
                    DateTime now = DateTime.Now;
                    String name_prefix = DocumentTemplatesManager.GetArticulStrDisplay(articul);
                    // Date and time parts are concatenated without zero padding, so single-digit
                    // months, days, hours or minutes show as one digit. The courier's name comes
                    // from the first task.
                    String name = name_prefix + " " + tasks[0].CourierLFP + " от " + now.Year + "-" + now.Month + "-" + now.Day + " " + now.Hour + "-" + now.Minute;
                    // The document takes its file type and description from the template and uses
                    // 0 as the second argument.
                    return new Documents(articul, 0, scope, buffer, template.FileType, name, template.Description);
                }
                else
                {
                    throw new Exception("В последовательности задач должен быть указан только один курьер");
                }
            }
            else
            {
                throw new Exception("Список задач не передан");
            }
        }
        
        /// <summary>
        /// Create report of bills sent to agent, as CSV or as Excel document from template
        /// </summary>
        /// <param name="dict">report parameters: period, bills, agentName, usecsv</param>
        /// <param name="articul">articul for document</param>
        /// <returns>return document with report data in Bytes array format</returns>        
        private static Documents CreateReportSendToAgent(Dictionary<string, object> dict, DocumentTemplatesArticul articul)
        {
            // The keys here are lowercase. Convert.ToBoolean accepts a bool or a "True"/"False"
            // string. If "bills" is missing, or is not a List<Bill>, the foreach loops below fail.
            String period = dict["period"].ToString();
            List<Bill> lst = dict["bills"] as List<Bill>;
            String agentName = dict["agentName"].ToString();
            Boolean useCSV = Convert.ToBoolean(dict["usecsv"]);

            if (useCSV) //используем csv вариант
            {
                // num is the 1-based row number printed in the first column of each data line.
                int num = 1;
                // The divisor for volume weight is fetched once for the whole report, not once per
                // bill.
                Constants volume_weight_denominator = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator);
                // Caches each Request by RequestID, so bills sharing a request read bill.Request
                // only for the first such bill and reuse it afterwards.
                Dictionary<int, Request> dictionaryRequest = new Dictionary<int, Request>();
                StringBuilder csvTemplate = new StringBuilder();
                // The header has 24 semicolon-separated columns with no trailing semicolon, while
                // every data field below, including the last, is followed by one. The column order
                // matches A–X of the Excel branch.
                csvTemplate.Append("п/п;");
                csvTemplate.Append("Дата накл.;");
                csvTemplate.Append("Накладная №;");
                csvTemplate.Append("Клиент;");
                csvTemplate.Append("Отправитель;");
                csvTemplate.Append("Отправитель лицо;");
                csvTemplate.Append("Город отправки;");
                csvTemplate.Append("Адрес отправки;");
                csvTemplate.Append("Получатель;");
                csvTemplate.Append("Получатель лицо;");
                csvTemplate.Append("Город доставки;");
                csvTemplate.Append("Адрес доставки;");
                csvTemplate.Append("Срочность;");
                csvTemplate.Append("Вес, кг;");
                csvTemplate.Append("V вес, кг;");
                csvTemplate.Append("Число мест;");
                csvTemplate.Append("Габариты LxWxH, см;");
                csvTemplate.Append("Вид груза;");
                csvTemplate.Append("Описание груза;");
                csvTemplate.Append("Дата открытия;");
                csvTemplate.Append("Состояние трейса;");
                csvTemplate.Append("Описание трейса;");
                csvTemplate.Append("Дата;");
                csvTemplate.Append("Код события");
                csvTemplate.Append("\n");

                foreach (Data.Bill item in lst)
                {
                    Data.Bill bill = item;
                    double calcWeightVolume = 0;
                    String strDim = "-";
                    // Volume weight is computed only when all three dimensions are present. For
                    // example, W 40, H 30 and L 20 give 24000; with a divisor of 6000 that is 4,
                    // and the string is "20x40x30" in L x W x H order. Otherwise the values stay 0
                    // and "-".
                    if (bill.Width != null && bill.Height != null && bill.Length != null)
                    {
                        calcWeightVolume = (bill.Width.Value * bill.Height.Value * bill.Length.Value) / Convert.ToDouble(volume_weight_denominator.Value);
                        strDim = bill.Length.Value + "x" + bill.Width.Value + "x" + bill.Height.Value;
                    }
                    Request request = null;
                    if (!dictionaryRequest.ContainsKey(bill.RequestID))
                    {
                        request = bill.Request;
                        dictionaryRequest.Add(bill.RequestID, request);
                    }
                    else
                    {
                        request = dictionaryRequest[bill.RequestID];
                    }

                    csvTemplate.Append(num.ToString() + ";");
                    // Text fields pass through PrepareToCSV before the separator is added. The row
                    // number and the "№ "-prefixed IDPub are written without it.
                    csvTemplate.Append(PrepareToCSV(bill.AcceptToStoreDateFull) + ";");
                    csvTemplate.Append("№ " + bill.IDPub + ";");
                    csvTemplate.Append(PrepareToCSV(bill.ClientName) + ";");
                    csvTemplate.Append(PrepareToCSV(request.SenderName) + ";");
                    csvTemplate.Append(PrepareToCSV(request.ContactName) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.PlaceFromNameShort) + ";");
                    csvTemplate.Append(PrepareToCSV(request.ContactAddress) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.ContactCompany) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.ContactName) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.PlaceToNameShort) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.ContactAddress) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.IsHighPriorityStr) + ";");
                    // Unlike the Excel branch, the CSV uses a comma as the decimal separator, so
                    // "2.5" becomes "2,5". A null weight or seat count is printed as 0.
                    csvTemplate.Append(PrepareToCSV((bill.Weight ?? 0).ToString().Replace(".", ",")) + ";");
                    csvTemplate.Append(PrepareToCSV(calcWeightVolume.ToString().Replace(".", ",")) + ";");
                    csvTemplate.Append(PrepareToCSV((bill.NumberOfSeats ?? 0).ToString()) + ";");
                    csvTemplate.Append(PrepareToCSV(strDim) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.CargoTypeName) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.Description) + ";");
                    String strDate = "-";
                    String strAction = "-";
                    String strDescription = "-";
                    // The three trace fields are filled only for bills whose status is a trace;
                    // all other bills show "-" in each.
                    if (bill.StatusIsTrace)
                    {
                        strDate = bill.TraceDateStr;
                        strAction = bill.TraceName;
                        strDescription = bill.TraceDescription;
                    }
                    csvTemplate.Append(PrepareToCSV(strDate) + ";");
                    csvTemplate.Append(PrepareToCSV(strAction) + ";");
                    csvTemplate.Append(PrepareToCSV(strDescription) + ";");

                    // The status date falls back to CreateDate when SetStatusTime is null and is
                    // formatted as the culture's short date.
                    csvTemplate.Append(PrepareToCSV((bill.SetStatusTime ?? bill.CreateDate).ToShortDateString()) + ";");
                    csvTemplate.Append(PrepareToCSV(bill.StatusName) + ";");

                    csvTemplate.Append("\n");
                    num++;
                }

                // The text is encoded in code page 1251 (Windows Cyrillic) so that the Russian
                // headers and values map to single bytes.
                byte[] buffer = Encoding.GetEncoding(1251).GetBytes(csvTemplate.ToString());

                DateTime now = DateTime.Now;
                String name_prefix = DocumentTemplatesManager.GetArticulStrDisplay(articul);
                // Unlike the routing sheet, this name contains only the articul prefix and the
                // unpadded date and time.
                String name = name_prefix + " от " + now.Year + "-" + now.Month + "-" + now.Day + " " + now.Hour + "-" + now.Minute;
                // The CSV document does not look up a template. It uses the fixed CSV file type,
                // an empty description and the CourierTask scope.
                return new Documents(articul, 0, DocumentTemplatesScope.CourierTask, buffer, DocumentTemplatesFileType.CSV, name, String.Empty);
            }
            else
            {
                // The Excel branch alone fills Period and AgentName; the CSV branch reads these
                // values but never writes them.
                DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
                ExcelWriterManager man = new ExcelWriterManager(template.FileData);
                man.AddCell("Period", new TemplateCell(period, null));
                man.AddCell("AgentName", new TemplateCell(agentName, null));
                // The same per-RequestID cache as in the CSV branch, so each distinct request is
                // read from a bill only once.
                Dictionary<int, Request> dictionaryRequest = new Dictionary<int, Request>();
                int num = 1;
                Constants volume_weight_denominator = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator);
                foreach (Data.Bill item in lst)
                {
                    Data.Bill bill = item;
                    double calcWeightVolume = 0;
                    String strDim = "-";
                    if (bill.Width != null && bill.Height != null && bill.Length != null)
                    {
                        // The same volume-weight formula and dimension string as the CSV branch,
                        // with 0 and "-" when any dimension is null.
                        calcWeightVolume = (bill.Width.Value * bill.Height.Value * bill.Length.Value) / Convert.ToDouble(volume_weight_denominator.Value);
                        strDim = bill.Length.Value + "x" + bill.Width.Value + "x" + bill.Height.Value;
                    }
                    Request request = null;
                    if (!dictionaryRequest.ContainsKey(bill.RequestID))
                    {
                        request = bill.Request;
                        dictionaryRequest.Add(bill.RequestID, request);
                    }
                    else
                    {
                        request = dictionaryRequest[bill.RequestID];
                    }

                    // Each bill fills one row across columns A–X, all with 0 as the fourth
                    // argument.
                    TemplateCell tplCellNum = new TemplateCell(num.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A", 0);
                    TemplateCell tplCellDate = new TemplateCell(bill.AcceptToStoreDateFull, null, "B", 0);
                    // The bill number is written bare here, without the "№ " prefix used in the
                    // CSV branch.
                    TemplateCell tplCellNumber = new TemplateCell(bill.IDPub, null, "C", 0);
                    TemplateCell tplCellClientName = new TemplateCell(bill.ClientName, null, "D", 0);
                    TemplateCell tplCellSenderName = new TemplateCell(request.SenderName, null, "E", 0);
                    TemplateCell tplCellSenderContactName = new TemplateCell(request.ContactName, null, "F", 0);
                    TemplateCell tplCellCityFrom = new TemplateCell(bill.PlaceFromNameShort, null, "G", 0);
                    TemplateCell tplCellAdressFrom = new TemplateCell(request.ContactAddress, null, "H", 0);
                    TemplateCell tplCellReceiverName = new TemplateCell(bill.ContactCompany, null, "I", 0);
                    TemplateCell tplCellReceiverContactName = new TemplateCell(bill.ContactName, null, "J", 0);
                    TemplateCell tplCellCityTo = new TemplateCell(bill.PlaceToNameShort, null, "K", 0);
                    TemplateCell tplCellAdressTo = new TemplateCell(bill.ContactAddress, null, "L", 0);
                    TemplateCell tplCellHighPriority = new TemplateCell(bill.IsHighPriorityStr, null, "M", 0);
                    // Numeric cells use a dot separator, the reverse of the CSV branch's
                    // replacement, so they fit a Number cell type.
                    TemplateCell tplCellWeight = new TemplateCell((bill.Weight ?? 0).ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "N", 0);
                    TemplateCell tplCellWeightVolume = new TemplateCell(calcWeightVolume.ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "O", 0);
                    TemplateCell tplCellSeats = new TemplateCell((bill.NumberOfSeats ?? 0).ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "P", 0);
                    TemplateCell tplCellDims = new TemplateCell(strDim, null, "Q", 0);

                    TemplateCell tplCellType = new TemplateCell(bill.CargoTypeName, null, "R", 0);
                    TemplateCell tplCelldDescription = new TemplateCell(bill.Description, null, "S", 0);
                    String strDate = "-";
                    String strAction = "-";
                    String strDescription = "-";
                    // Trace date, name and description are shown only for trace statuses,
                    // otherwise "-".
                    if (bill.StatusIsTrace)
                    {
                        strDate = bill.TraceDateStr;
                        strAction = bill.TraceName;
                        strDescription = bill.TraceDescription;
                    }
                    TemplateCell tplCellBillTraceTime = new TemplateCell(strDate, null, "T", 0);
                    TemplateCell tplCellBillTraceName = new TemplateCell(strAction, null, "U", 0);
                    TemplateCell tplCellBillTraceDesc = new TemplateCell(strDescription, null, "V", 0);
                    // Falls back to CreateDate when no status time is set, matching the CSV
                    // column.
                    TemplateCell tplCellBillStatusSetDate = new TemplateCell((bill.SetStatusTime ?? bill.CreateDate).ToShortDateString(), null, "W", 0);
                    TemplateCell tplCellStatusName = new TemplateCell(bill.StatusName, null, "X", 0);

                    List<TemplateCell> tplCellRow = new List<TemplateCell>();
                    tplCellRow.Add(tplCellNum);
                    tplCellRow.Add(tplCellDate);
                    tplCellRow.Add(tplCellNumber);
                    tplCellRow.Add(tplCellClientName);
                    tplCellRow.Add(tplCellSenderName);
                    tplCellRow.Add(tplCellSenderContactName);
                    tplCellRow.Add(tplCellCityFrom);
                    tplCellRow.Add(tplCellAdressFrom);
                    tplCellRow.Add(tplCellReceiverName);
                    tplCellRow.Add(tplCellReceiverContactName);
                    tplCellRow.Add(tplCellCityTo);
                    tplCellRow.Add(tplCellAdressTo);
                    tplCellRow.Add(tplCellHighPriority);
                    tplCellRow.Add(tplCellWeight);
                    tplCellRow.Add(tplCellWeightVolume);
                    tplCellRow.Add(tplCellSeats);
                    tplCellRow.Add(tplCellDims);
                    tplCellRow.Add(tplCellType);
                    tplCellRow.Add(tplCelldDescription);

                    tplCellRow.Add(tplCellBillTraceTime);
                    tplCellRow.Add(tplCellBillTraceName);
                    tplCellRow.Add(tplCellBillTraceDesc);

                    tplCellRow.Add(tplCellBillStatusSetDate);
                    tplCellRow.Add(tplCellStatusName);

                    TemplateRow row = new TemplateRow(tplCellRow, false);
                    // Data rows go to the template region named "Table", one per bill, in list
                    // order.
                    man.AddRow("Table", row);
                    num++;
                }
                // Parse is called only after the header cells and all rows have been added.
                byte[] buffer = man.Parse();
                DateTime now = DateTime.Now;
                String name_prefix = DocumentTemplatesManager.GetArticulStrDisplay(articul);
                String name = name_prefix + " от " + now.Year + "-" + now.Month + "-" + now.Day + " " + now.Hour + "-" + now.Minute;
                // The scope is CourierTask here as well, and the file type and description come
                // from the template.
                return new Documents(articul, 0, DocumentTemplatesScope.CourierTask, buffer, template.FileType, name, template.Description);
            }

        }
    }
}
