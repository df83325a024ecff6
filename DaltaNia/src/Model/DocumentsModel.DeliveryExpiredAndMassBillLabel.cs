/*
 * Builds two documents from lists of bills: a report of overdue deliveries and a sheet of per-seat
 * shipping labels. Both spreadsheet paths load a template by articul through
 * DocumentTemplatesModel, fill named regions of an ExcelWriterManager with TemplateCell and
 * TemplateRow objects, call Parse to get the file bytes, and wrap them in a Documents object. The
 * overdue report can instead be produced as semicolon-separated text, chosen by a flag in the
 * input dictionary. The two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Spreadsheet;
using DaltaNia.Data;
using DaltaNia.ExcelWriterClasses;
using DaltaNia.Manager;
using Newtonsoft.Json.Linq;


namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Reads the "bills", "expireddays" and "useCSV" entries from documentData; each cast
        /// throws if its key is missing or holds another type. The expireddays dictionary maps a
        /// bill ID to its overdue days, and each listed bill needs an entry there, because both
        /// branches use the indexer, which throws KeyNotFoundException on a missing ID.
        /// </summary>
        private static Documents CreateBillShippingDeliveryExpired(Dictionary<string, object> documentData, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            List<Bill> bColl = (List<Bill>)documentData["bills"];
            Dictionary<int, double> expColl = (Dictionary<int, double>)documentData["expireddays"];
            Boolean useCSV = (Boolean)documentData["useCSV"];
            if (!useCSV)
            {
                DocumentTemplates docTemplate = DocumentTemplatesModel.GetByArticul(articul);
                ExcelWriterManager excelWriter = new ExcelWriterManager(docTemplate.FileData);

                // The same date string goes into the CreateDate cell and into the document name,
                // so the two always match.
                string GetDateNow = DateTime.Now.ToShortDateString();
                excelWriter.AddCell("CreateDate", new TemplateCell(GetDateNow));
                // A 1-based running row number written into column A, independent of the bill IDs.
                int cnt = 1;
                foreach (Bill b in bColl)
                {
                    Bill curBill = (Bill)b;
                    TemplateCell A = new TemplateCell(cnt.ToString(), CellValues.Number, "A");
                    TemplateCell B = new TemplateCell(curBill.IDPub, null, "B");
                    TemplateCell C = new TemplateCell(curBill.AcceptToStoreDateShort, null, "C");
                    TemplateCell D = new TemplateCell(curBill.ClientName, null, "D");
                    TemplateCell E = new TemplateCell(curBill.PlaceFromNameShort, null, "E");
                    TemplateCell F = new TemplateCell(curBill.PlaceToNameShort, null, "F");
                    TemplateCell G = new TemplateCell(curBill.ConsolidationAgentName, null, "G");
                    TemplateCell H = new TemplateCell(curBill.StatusName, null, "H");
                    double expCnt = expColl[curBill.ID];
                    // "N0" rounds to a whole number and adds the current culture's group
                    // separator, so 12.6 days becomes "13" and 1234 becomes "1,234" under en-US.
                    TemplateCell I = new TemplateCell(expCnt.ToString("N0"), null, "I");
                    // Each bill becomes one row of nine cells, A through I, appended to the
                    // "Table" region in the order of the bill list.
                    TemplateRow tRow = new TemplateRow(false);
                    tRow.AddCell(A);
                    tRow.AddCell(B);
                    tRow.AddCell(C);
                    tRow.AddCell(D);
                    tRow.AddCell(E);
                    tRow.AddCell(F);
                    tRow.AddCell(G);
                    tRow.AddCell(H);
                    tRow.AddCell(I);
                    excelWriter.AddRow("Table", tRow);
                    cnt++;
                }

                // Parse is called once, after every row has been added, to produce the final file
                // bytes.
                byte[] fileData = excelWriter.Parse();
                string docName = "Отчет о просроченных грузах " + GetDateNow;
                Documents resDoc = new Documents(
                articul, 0, scope, fileData, docTemplate.FileType, docName, docTemplate.Description);

                return resDoc;
            }
            else
            {
                // Writes a title line, the creation date and a header row, then one line per bill
                // with fields in the same order as spreadsheet columns A to I, joined by
                // semicolons; field values are appended as they are.
                StringBuilder fileData = new StringBuilder();
                fileData.AppendLine("Отчет о просроченных доставках");
                fileData.AppendLine("Сформировано:" + DateTime.Now.ToShortDateString());
                fileData.AppendLine("№ п/п;№ накладной;Дата принятия груза на склад;Клиент;Город отправки;Город доставки;Агент;Текущий статус;Количество дней просрочки");
                int cnt = 1;
                foreach (Bill b in bColl)
                {
                    Bill curBill = (Bill)b;
                    double expCnt = expColl[curBill.ID];
                    fileData.Append(cnt.ToString());
                    fileData.Append(";");
                    fileData.Append(curBill.IDPub);
                    fileData.Append(";");
                    fileData.Append(curBill.AcceptToStoreDateShort);
                    fileData.Append(";");
                    fileData.Append(curBill.ClientName);
                    fileData.Append(";");
                    fileData.Append(curBill.PlaceFromNameShort);
                    fileData.Append(";");
                    fileData.Append(curBill.PlaceToNameShort);
                    fileData.Append(";");
                    fileData.Append(curBill.ConsolidationAgentName);
                    fileData.Append(";");
                    fileData.Append(curBill.StatusName);
                    fileData.Append(";");
                    fileData.AppendLine(expCnt.ToString("N0"));
                    cnt++;
                }
                // The text is turned into windows-1251 bytes, which can hold the Cyrillic header
                // and title text.
                byte[] b1251 = Encoding.GetEncoding("windows-1251").GetBytes(fileData.ToString());
                // Convert.ToString on the enum gives its member name, so the name is that name
                // followed by "(CSV)" and today's short date.
                string docName = Convert.ToString(articul) + "(CSV) " + DateTime.Now.ToShortDateString();

                // In this branch the scope parameter is ignored: scope is always Report, file type
                // CSV, and the description empty.
                Documents resDoc = new Documents(
                    articul, 0, DocumentTemplatesScope.Report, b1251, DocumentTemplatesFileType.CSV, docName, string.Empty);
                return resDoc;
            }
        }
        
        /// <summary>
        /// Adds one label block to the "WayBillLabel" region for each seat of each bill, in bill
        /// order and then seat order. A bill whose NumberOfSeats is null or zero gets no labels; a
        /// bill with 3 seats gets three blocks numbered 1, 2 and 3 of 3.
        /// </summary>
        private static Documents CreateMassBillLabel(List<Bill> bColl, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            DocumentTemplates docTemplate = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager excelWriter = new ExcelWriterManager(docTemplate.FileData);
            // бежим по всем накладным
            foreach (Bill b in bColl)
            {
                // The request is needed only for its ContactAddress, which is read for every seat
                // further down.
                Request req = b.Request;
                if (b.NumberOfSeats != null)
                {
                    // бежим по количеству мест
                    for (int i = 1; i <= b.NumberOfSeats; ++i)
                    {
                        // A fresh cell list is built for every seat, so no cell is shared between
                        // label blocks; the fourth constructor argument runs from 0 to 18 across
                        // the list.
                        List<TemplateCell> hRow1 = new List<TemplateCell>();
                        hRow1.Add(new TemplateCell(b.IDPub, null, "A", 0, 3));
                        // последующие строчки шапки
                        hRow1.Add(new TemplateCell(b.IDPub, null, "A", 1, 3));
                        hRow1.Add(new TemplateCell(string.Empty, null, "D", 0, 2));
                        hRow1.Add(new TemplateCell("www.cargo-company.example \n 8 (000)00-00-000 \n 8 (800)000-00-00", null, "D", 1, 2));
                        // The seat index i, the word between, and the total seat count form the "i
                        // of N" line of the label.
                        hRow1.Add(new TemplateCell(i.ToString(), CellValues.Number, "A", 2, null, 2));
                        hRow1.Add(new TemplateCell("из", null, "B", 2, null, 2));
                        hRow1.Add(new TemplateCell(b.NumberOfSeats.Value.ToString(), CellValues.Number, "C", 2, null, 2));
                        hRow1.Add(new TemplateCell("Вес места", null, "D", 2));
                        hRow1.Add(new TemplateCell("Общий вес груза", null, "E", 2));
                        hRow1.Add(new TemplateCell(string.Empty, null, "D", 3));
                        string weight = string.Empty;
                        if (b.Weight.HasValue)
                        {
                            // ToString uses the current culture, so a comma decimal separator is
                            // turned into a dot before the value goes into a Number cell; 12,5
                            // becomes "12.5".
                            weight = b.Weight.Value.ToString().Replace(',', '.');
                        }
                        hRow1.Add(new TemplateCell(weight, CellValues.Number, "E", 3));
                        // A null or empty description is replaced by a fixed placeholder text, so
                        // that row of the label is never blank.
                        if (!string.IsNullOrEmpty(b.Description))
                        {
                            hRow1.Add(new TemplateCell(b.Description, null, "A", 4, 5));
                        }
                        else
                        {
                            hRow1.Add(new TemplateCell("Описание отсутствует", null, "A", 4, 5));
                        }
                        hRow1.Add(new TemplateCell(req.ContactAddress, null, "A", 5, 5));
                        hRow1.Add(new TemplateCell("Получатель", null, "A", 6, 2));
                        hRow1.Add(new TemplateCell(b.ContactCompany, null, "C", 6, 3));
                        hRow1.Add(new TemplateCell(b.ContactAddress, null, "A", 7, 5));
                        // These empty cells fill out the remaining positions of the block, so
                        // every label has the same size.
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 8, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 9, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 10, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 11, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 12, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 13, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 14, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 15, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 16, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 17, 5));
                        hRow1.Add(new TemplateCell(string.Empty, null, "A", 18, 5));
                        excelWriter.AddRow("WayBillLabel", new TemplateRow(hRow1, false));
                    }
                }
            }

            byte[] fileData = excelWriter.Parse();
            // Unlike the overdue report, this name is fixed and carries no date.
            string docName = "Марки места для накладных";

            Documents resDoc = new Documents(
            articul, 0, scope, fileData, docTemplate.FileType, docName, docTemplate.Description);

            return resDoc;
        }  
    }
}
