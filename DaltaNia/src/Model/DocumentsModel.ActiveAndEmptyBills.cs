/*
 * Builds two report documents from a parameter dictionary that holds a list of bills and a flag
 * choosing plain CSV or a filled spreadsheet template. Each method loads the template stored for
 * the given articul and wraps it in an ExcelWriterManager. Then it either writes
 * semicolon-separated text encoded in code page 1251, or fills named cells plus a "Table" row
 * region and calls Parse. Both return a report-scope Documents with id 0 and a name made from the
 * articul's display string and the current time. The first report adds a days-overdue column; the
 * second resolves pickup agent names through a per-call cache.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using DaltaNia.Data;
using DaltaNia.ExcelWriterClasses;
using DaltaNia.Manager;
using System;
using System.Collections.Generic;
using System.Text;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Reads the keys "placeStr", "bills" and "usecsv" from dict, and a missing key throws.
        /// Because bills is taken with as, a value that is not a List&lt;Bill&gt; becomes null and
        /// the foreach then throws.
        /// </summary>
        private static Documents CreateReportActiveBills(Dictionary<string, object> dict, DocumentTemplatesArticul articul)
        {
            string placeStr = dict["placeStr"].ToString();
            List<Bill> bills = dict["bills"] as List<Bill>;
            // Convert.ToBoolean returns false for null, accepts a bool or the strings
            // "True"/"False" in any case, and throws FormatException for other strings.
            bool usecsv = Convert.ToBoolean(dict["usecsv"]);
            DocumentTemplates docTemp = DocumentTemplatesModel.GetByArticul(articul);
            // The writer is created from the template bytes before the branch, so the template is
            // loaded even when the CSV path ignores it.
            ExcelWriterManager exWriter = new ExcelWriterManager(docTemp.FileData);
            if (usecsv)
            {
                StringBuilder sb = new StringBuilder();
                // AppendLine ends these title lines with Environment.NewLine, while the header and
                // data rows below end with a bare "\n".
                sb.AppendLine("Отчет по активным накладным");
                sb.AppendLine("От " + DateTime.Now.ToShortDateString());
                sb.AppendLine("Регион: " + placeStr);
                sb.AppendLine("");
                sb.Append("№ накладной;");
                sb.Append("Клиент;");
                sb.Append("Откуда;");
                sb.Append("Куда;");
                sb.Append("Дата создания;");
                sb.Append("Дата отправки;");
                sb.Append("Текущий статус;");
                sb.Append("Дата послед. статуса;");
                sb.Append("Нарушение срока;");
                // Every field, the last included, is followed by a semicolon, so each row ends
                // with an empty trailing column.
                sb.Append("\n");
                foreach (Bill bill in bills)
                {
                    sb.Append(bill.IDPub + ";");
                    sb.Append(bill.ClientName + ";");
                    sb.Append(bill.PlaceFromNameShort + ";");
                    sb.Append(bill.PlaceToNameShort + ";");
                    sb.Append(bill.CreateDate.ToShortDateString() + " " + bill.CreateDate.ToShortTimeString() + ";");
                    // The sixth column is always written empty, here and in column F of the
                    // template path.
                    sb.Append(string.Empty + ";");
                    sb.Append(bill.StatusName + ";");
                    sb.Append(bill.SetStatusTimeDisplayShort + ";");
                    // Days past the deadline, where the deadline is CreateDate plus
                    // DeliveryTimeMax days. TimeSpan.Days truncates: created on day 10 at 09:00
                    // with a limit of 3 gives a deadline of day 13 at 09:00, and "now" on day 15
                    // at 08:00 gives 1 day 23 hours, so 1.
                    int warn = 0;
                    if (bill.DeliveryTimeMax.HasValue)
                    {
                        warn = (DateTime.Now - bill.CreateDate.AddDays(bill.DeliveryTimeMax.Value)).Days;
                    }
                    // Bills not yet past their deadline yield a negative span and are clamped to
                    // 0. Bills without DeliveryTimeMax also show 0.
                    if (warn < 0)
                    {
                        warn = 0;
                    }
                    sb.Append(warn + ";");
                    sb.Append("\n");
                }
                // Single-byte Cyrillic code page; characters it cannot map are replaced by the
                // encoder's fallback.
                byte[] result = Encoding.GetEncoding(1251).GetBytes(sb.ToString());
                DateTime _now = DateTime.Now;
                // Date parts are not zero-padded, so month 3, day 5, hour 9 and minute 7 give
                // "-3-5 9-7". The same format is used in all four return paths.
                string docName = DocumentTemplatesManager.GetArticulStrDisplay(articul) + " от " + _now.Year + "-" + _now.Month + "-" + _now.Day + " " + _now.Hour + "-" + _now.Minute;
                // The CSV document always gets the CSV file type and an empty description,
                // whatever the template declares.
                Documents document_1 = new Documents(articul, 0, DocumentTemplatesScope.Report, result, DocumentTemplatesFileType.CSV, docName, string.Empty);
                return document_1;
            }
            else
            {
                // "CreateDate" and "RegionName" are single named placeholders in the template,
                // filled once before the rows.
                exWriter.AddCell("CreateDate", new TemplateCell(DateTime.Now.ToShortDateString()));
                exWriter.AddCell("RegionName", new TemplateCell(placeStr));
                int count = 0;
                foreach (Bill bill in bills)
                {
                    TemplateCell cell_A = new TemplateCell(bill.IDPub, null, "A");
                    TemplateCell cell_B = new TemplateCell(bill.ClientName, null, "B");
                    TemplateCell cell_C = new TemplateCell(bill.PlaceFromNameShort, null, "C");
                    TemplateCell cell_D = new TemplateCell(bill.PlaceToNameShort, null, "D");
                    TemplateCell cell_E = new TemplateCell(bill.CreateDate.ToShortDateString() + " " + bill.CreateDate.ToShortTimeString(), null, "E");
                    TemplateCell cell_F = new TemplateCell(string.Empty, null, "F");
                    TemplateCell cell_G = new TemplateCell(bill.StatusName, null, "G");
                    TemplateCell cell_H = new TemplateCell(bill.SetStatusTimeDisplayShort, null, "H");
                    int warn = 0;
                    if (bill.DeliveryTimeMax.HasValue)
                    {
                        warn = (DateTime.Now - bill.CreateDate.AddDays(bill.DeliveryTimeMax.Value)).Days;
                    }
                    if (warn < 0)
                    {
                        warn = 0;
                    }
                    TemplateCell cell_I = new TemplateCell(warn.ToString(), null, "I");
                    List<TemplateCell> cells = new List<TemplateCell>();
                    cells.Add(cell_A);
                    cells.Add(cell_B);
                    cells.Add(cell_C);
                    cells.Add(cell_D);
                    cells.Add(cell_E);
                    cells.Add(cell_F);
                    cells.Add(cell_G);
                    cells.Add(cell_H);
                    cells.Add(cell_I);
                    TemplateRow row = new TemplateRow(cells, false);
                    // Rows are appended to the template's "Table" region in the order of the bills
                    // list.
                    exWriter.AddRow("Table", row);
                    count++;
                }
                // The returned document keeps the template's own file type and description.
                byte[] result = exWriter.Parse();
                DateTime _now = DateTime.Now;
                string docName = DocumentTemplatesManager.GetArticulStrDisplay(articul) + " от " + _now.Year + "-" + _now.Month + "-" + _now.Day + " " + _now.Hour + "-" + _now.Minute;
                Documents document = new Documents(articul, 0, DocumentTemplatesScope.Report, result, docTemp.FileType, docName, docTemp.Description);
                return document;
            }
        }

        /// <summary>
        /// Uses the keys "period", "bills" and "usecsv" with the same failure behaviour as the
        /// method above. The "Period" cell is added before the branch, so the CSV path fills it on
        /// a writer it never uses. The CSV output has only a header line, with no title block.
        /// </summary>
        private static Documents CreateReportEmptyBills(Dictionary<string, object> dict, DocumentTemplatesArticul articul)
        {
            string period = dict["period"].ToString();
            List<Bill> bills = dict["bills"] as List<Bill>;
            bool usecsv = Convert.ToBoolean(dict["usecsv"]);
            DocumentTemplates docTemp = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager exWriter = new ExcelWriterManager(docTemp.FileData);
            TemplateCell cellPeriod = new TemplateCell(period);
            exWriter.AddCell("Period", cellPeriod);
            if (usecsv)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("п/п;");
                sb.Append("Номер накладной;");
                sb.Append("Номер заявки;");
                sb.Append("Дата приема на склад;");
                sb.Append("Статус накладной;");
                sb.Append("Клиент;");
                sb.Append("Агент (забрал);");
                sb.Append("Агент (доставил);");
                sb.Append("\n");
                // 1-based running number written as the first column of each row.
                int i = 1;
                // Caches agent names by RequestAgentID for this call only. For ids 5, 5, 7,
                // bill.Request is read for the first and third bills, and the second reuses the
                // cached name.
                Dictionary<int, string> agents = new Dictionary<int, string>();
                foreach (Bill bill in bills)
                {
                    // Default label kept when the bill has no agent id.
                    string agentName = "Не назначен";
                    if (agents.ContainsKey((bill.RequestAgentID.HasValue) ? (bill.RequestAgentID.Value) : 0))
                    {
                        agentName = agents[(bill.RequestAgentID.HasValue) ? (bill.RequestAgentID.Value) : 0];
                    }
                    else
                    {
                        if (bill.RequestAgentID.HasValue)
                        {
                            // Reached only for a bill whose agent id is set and not yet cached.
                            // bill.Request must be non-null here or this line throws.
                            agentName = bill.Request.AgentName;
                            // The ternary always takes Value here because this line sits inside
                            // the HasValue check.
                            agents.Add((bill.RequestAgentID.HasValue) ? (bill.RequestAgentID.Value) : 0, agentName);
                        }
                    }
                    sb.Append(i.ToString() + ";");
                    sb.Append(bill.IDPub + ";");
                    sb.Append(bill.RequestID.ToString() + ";");
                    sb.Append(bill.AcceptToStoreDateShort + ";");
                    sb.Append(bill.StatusName + ";");
                    sb.Append(bill.ClientName + ";");
                    sb.Append(agentName + ";");
                    // The delivering agent is taken directly from the bill without using the
                    // cache.
                    sb.Append(bill.ConsolidationAgentName + ";");
                    sb.Append("\n");
                    i++;
                }
                byte[] result = Encoding.GetEncoding(1251).GetBytes(sb.ToString());
                DateTime _now = DateTime.Now;
                string docName = DocumentTemplatesManager.GetArticulStrDisplay(articul) + " от " + _now.Year + "-" + _now.Month + "-" + _now.Day + " " + _now.Hour + "-" + _now.Minute;
                Documents document_1 = new Documents(articul, 0, DocumentTemplatesScope.Report, result, DocumentTemplatesFileType.CSV, docName, string.Empty);
                return document_1;
            }
            else
            {
                // Repeats the CSV branch's numbering and agent lookup so that both outputs carry
                // the same values.
                int i = 1;
                Dictionary<int, string> agents = new Dictionary<int, string>();
                foreach (Bill bill in bills)
                {
                    // Only the row-number cell is given the OpenXml Number cell type; every other
                    // cell passes null and is written as text.
                    TemplateCell cell_A = new TemplateCell(i.ToString(), CellValues.Number, "A");
                    TemplateCell cell_B = new TemplateCell(bill.IDPub, null, "B");
                    TemplateCell cell_C = new TemplateCell(bill.RequestID.ToString(), null, "C");
                    TemplateCell cell_D = new TemplateCell(bill.AcceptToStoreDateShort, null, "D");
                    TemplateCell cell_E = new TemplateCell(bill.StatusName, null, "E");
                    TemplateCell cell_F = new TemplateCell(bill.ClientName, null, "F");
                    string agentName = "Не назначен";
                    if (agents.ContainsKey((bill.RequestAgentID.HasValue) ? (bill.RequestAgentID.Value) : 0))
                    {
                        agentName = agents[(bill.RequestAgentID.HasValue) ? (bill.RequestAgentID.Value) : 0];
                    }
                    else
                    {
                        if (bill.RequestAgentID.HasValue)
                        {
                            agentName = bill.Request.AgentName;
                            agents.Add((bill.RequestAgentID.HasValue) ? (bill.RequestAgentID.Value) : 0, agentName);
                        }
                    }
                    TemplateCell cell_G = new TemplateCell(agentName, null, "G");
                    TemplateCell cell_H = new TemplateCell(bill.ConsolidationAgentName, null, "H");
                    List<TemplateCell> cells = new List<TemplateCell>();
                    cells.Add(cell_A);
                    cells.Add(cell_B);
                    cells.Add(cell_C);
                    cells.Add(cell_D);
                    cells.Add(cell_E);
                    cells.Add(cell_F);
                    cells.Add(cell_G);
                    cells.Add(cell_H);
                    // Eight cells, A to H, matching the eight CSV header fields in order.
                    TemplateRow row = new TemplateRow(cells, false);
                    exWriter.AddRow("Table", row);
                    i++;
                }
                // Parse returns the filled template bytes, and the document's type and description
                // come from the template record.
                byte[] result = exWriter.Parse();
                DateTime _now = DateTime.Now;
                string docName = DocumentTemplatesManager.GetArticulStrDisplay(articul) + " от " + _now.Year + "-" + _now.Month + "-" + _now.Day + " " + _now.Hour + "-" + _now.Minute;
                Documents document = new Documents(articul, 0, DocumentTemplatesScope.Report, result, docTemp.FileType, docName, docTemp.Description);
                return document;
            }
        }
    }
}
