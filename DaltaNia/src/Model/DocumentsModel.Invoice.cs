/*
 * Builds an invoice spreadsheet from a stored template. It fills the header placeholders, then
 * appends table rows in three sections: main services, declared-value fees and extra services.
 * Each row carries a bill's details, weights, price, percentage and total. The bill rows are
 * loaded once and split into main-service names and extra-service articuls. The courier-task
 * lookups, each bill's insurance value and each bill's percentage are cached in dictionaries that
 * the passes share. The row number and SummTotal run on across all sections, and any columns named
 * in a contragent constant are queued for removal before ewm.Parse renders the bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.ExcelWriterClasses;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Returns a new Documents whose data is the rendered spreadsheet. Rows are appended in a
        /// fixed order: each main service with its bills, then one declared-value header with its
        /// qualifying bills, then each extra service with its bills. That order matters because the
        /// declared-value pass depends on caches the first pass fills.
        /// </summary>
        private static Documents CreateInvoice(Invoice invoice, DocumentTemplatesArticul articul, DocumentTemplatesScope scope)
        {
            // The template is looked up by the same articul that is later stored on the returned
            // document, and its FileData is the workbook the writer fills.
            DocumentTemplates dt = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager ewm = new ExcelWriterManager(dt.FileData);
            
            // The ID is zero-padded to six digits, so ID 42 prints as "000042" followed by "от"
            // and the short creation date.
            TemplateCell c = new TemplateCell(invoice.ID.ToString("D6") + " от " + invoice.CreateDateShort);
            TemplateCell c0 = new TemplateCell(invoice.ContragentName);
            TemplateCell c1 = new TemplateCell(invoice.Contragent.ContractNumber);

            // AddCell targets a named placeholder in the template, while AddRow below appends rows
            // to the region named "Table".
            ewm.AddCell("InvoiceNumber", c);
            ewm.AddCell("ContragentName", c0);
            ewm.AddCell("ContractNumber", c1);
            
            // Every row of the invoice is fetched here once. The later passes only filter this
            // list in memory, and the same BillID can appear on several rows.
            List<BillInInvoice> list = BillInInvoiceModel.GetByInvoiceID(invoice.ID);
            // Holds distinct main-service names in first-seen order; that order sets the order of
            // the main-service sections.
            List<string> mainServiceList = new List<string>();
            // Maps each distinct extra-service articul to its display text. Its key order sets the
            // order of the extra-service sections.
            Dictionary<ExServiceArticul, string> exServiceArticulList = new Dictionary<ExServiceArticul, string>();

            foreach (BillInInvoice item in list)
            {
                // A row with a ServiceID counts as a main service. Any other row counts as an
                // extra service and is grouped by its articul instead.
                if (item.ServiceID.HasValue)
                {
                    if (!mainServiceList.Contains(item.ServiceName))
                        mainServiceList.Add(item.ServiceName);
                }
                else
                {
                    string display = ExServiceBindingModel.GetExServiceArticulStrDisplay((ExServiceArticul)item.ExServiceArticul);
                    if (!exServiceArticulList.ContainsKey((ExServiceArticul)item.ExServiceArticul))
                        exServiceArticulList.Add((ExServiceArticul)item.ExServiceArticul, display);
                }
            }

            // Caches the last courier task for each bill across all three passes. A failed lookup
            // is cached as null, so that bill is never queried again.
            Dictionary<int, CourierTask> cList = new Dictionary<int, CourierTask>();

            // prsList and insurancePercentValueList are filled only in the main-service pass. The
            // declared-value pass only reads insurancePercentValueList, so that pass must run first.
            // A bill missing from it falls back to 0.
            Dictionary<int, int> prsList = new Dictionary<int, int>();
            // Per-bill insurance value, recorded from the first main-service row seen for each
            // bill.
            Dictionary<int, double> insurancePercentValueList = new Dictionary<int, double>();

            // The volume-weight denominator is read once and reused by every row in all three
            // sections.
            Constants c5 = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator);

            // rowNumber is not reset between sections, so numbering runs on through the whole
            // table.
            int rowNumber = 1;
            double SummTotal = 0.0;
            foreach (string service in mainServiceList)
            {
                // Each service opens with a header row holding only "Услуга: " plus the service
                // name in column A.
                TemplateRow row = new TemplateRow(true);
                TemplateCell cell2 = new TemplateCell("Услуга: " + service, null, "A", 0, 23, null);
                row.AddCell(cell2);
                ewm.AddRow("Table", row);
                // Picks the main-service rows whose service name matches. Extra-service rows are
                // skipped here even if they carry the same name.
                foreach (BillInInvoice item in list.Where(p => p.ServiceName == service && p.ServiceID.HasValue))
                {
                    CourierTask task = null;
                    if (cList.ContainsKey(item.BillID))
                    {
                        task = cList[item.BillID];
                    }
                    else
                    {
                        try
                        {
                            // Last() throws when the bill has no courier tasks. The catch then
                            // caches null, and the date and client cells fall back to "Не
                            // найдено".
                            task = CourierTaskModel.GetByObjectID(item.BillID, CourierTaskObjectScope.Bill).Last();
                            cList.Add(item.BillID, task);
                        }
                        catch
                        {
                            cList.Add(item.BillID, null);
                        }
                    }

                    string date = "Не найдено";
                    string clientLFP = "Не найдено";
                    if (task != null)
                    {
                        date = task.ExecutedDateStr;
                        clientLFP = task.ClientLFP;
                    }
                    
                    double VolumeWeight = 0.0;
                    // Volume weight is computed only when all three dimensions are present, as
                    // their product over the denominator. For example, 10 × 20 × 30 with a
                    // denominator of 1000 gives 6.
                    if(item.Width.HasValue && item.Height.HasValue && item.Length.HasValue)
                        VolumeWeight = item.Width.Value * item.Height.Value * item.Length.Value / Convert.ToDouble(c5.Value);
                    double FactWeight = item.Weight ?? 0.0;
                    // The reported fact weight is the larger of the actual and volume weights; a
                    // missing Weight counts as 0.
                    if (VolumeWeight > FactWeight)
                        FactWeight = VolumeWeight;

                    double ExServiceSum = 0.0;
                    // Sums ExServicePrice over rows with the same bill and service name whose
                    // articul is one of the collected extra-service articuls. This is the
                    // extra-service share inside the bill's InitialPrice.
                    foreach (ExServiceArticul exServiceArticulItem in exServiceArticulList.Keys)
                    {
                        foreach (BillInInvoice exItem in list.Where(p => p.ServiceName == service && p.BillID == item.BillID && p.ExServiceArticul == exServiceArticulItem))
                        {
                            ExServiceSum += exItem.ExServicePrice ?? 0.0;
                        }
                    }
                    #region ПРС
                    double InsurancePercentValue = 0.0;
                    if (insurancePercentValueList.ContainsKey(item.BillID))
                    {
                        InsurancePercentValue = insurancePercentValueList[item.BillID];
                    }
                    else
                    {
                        // The first main-service row of a bill supplies the insurance value, and
                        // later rows of that bill reuse it.
                        InsurancePercentValue = item.InsurancePercentValue;
                        insurancePercentValueList.Add(item.BillID, InsurancePercentValue);
                    }

                    int ПРС = 0;
                    if (prsList.ContainsKey(item.BillID))
                    {
                        ПРС = prsList[item.BillID];
                    }
                    else
                    {
                        try
                        {
                            // The percentage is the gap between the initial price and the total
                            // price, with insurance and extra services added back, as a share of
                            // the initial price. For example, with insurance 50, initial 1000,
                            // total 900 and extras 100: (50+1000−900+100)×100/1000 = 25. If
                            // InitialPrice is missing or zero, the division gives infinity or NaN.
                            // Convert.ToInt32 then throws, and the catch leaves ПРС at 0.
                            ПРС = Convert.ToInt32((InsurancePercentValue + (item.InitialPrice ?? 0.0) - (item.TotalPrice ?? 0.0) + ExServiceSum) * 100.0 / (item.InitialPrice ?? 0.0));
                        }
                        catch { }
                        // The percentage is stored even when it fell back to 0, so it is computed
                        // once per bill. Every later main-service row of that bill reuses it.
                        prsList.Add(item.BillID, ПРС);
                    }
                    #endregion

                    // The printed base price leaves out the insurance and extra-service parts,
                    // which get rows of their own in the later sections. With the numbers above,
                    // 1000 − 50 − 100 = 850.
                    double InitialPrice = (item.InitialPrice ?? 0.0) - InsurancePercentValue - ExServiceSum;
                    // ПРС is applied as a percentage reduction: 850 − 8.5 × 25 = 637.5.
                    double TotalPrice = InitialPrice - (InitialPrice/100 * ПРС);
                    

                    #region Построение результатов
                    // Each data cell gets a value, an optional OpenXml data type (Number for
                    // numeric columns) and the column letter A–X it fills.
                    TemplateCell cell_0 = new TemplateCell(rowNumber.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A");
                    TemplateCell cell_1 = new TemplateCell(item.BillIDPub, null, "B");
                    TemplateCell cell_2 = new TemplateCell(item.AcceptToStoreDateShort, null, "C");
                    TemplateCell cell_3 = new TemplateCell(item.FromName, null, "D");
                    TemplateCell cell_4 = new TemplateCell(item.SenderName, null, "E");
                    TemplateCell cell_5 = new TemplateCell(item.ProjectName, null, "F");
                    TemplateCell cell_6 = new TemplateCell(item.SenderContactName, null, "G");
                    TemplateCell cell_7 = new TemplateCell(item.FromAddress, null, "H");
                    TemplateCell cell_8 = new TemplateCell(item.ContactCompany, null, "I");
                    TemplateCell cell_9 = new TemplateCell(item.ReciverContactName, null, "J");
                    TemplateCell cell_10 = new TemplateCell(item.ToName, null, "K");
                    TemplateCell cell_11 = new TemplateCell(item.ToAddress, null, "L");
                    TemplateCell cell_12 = new TemplateCell(item.CargoTypeName, null, "M");
                    TemplateCell cell_13 = new TemplateCell(item.NumberOfSeats.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "N");
                    // Any comma decimal separator from the current culture is swapped for a dot,
                    // so Number cells get a dot-separated value.
                    TemplateCell cell_14 = new TemplateCell((item.Weight ?? 0.0).ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "O");
                    TemplateCell cell_15 = new TemplateCell(VolumeWeight.ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "P");
                    TemplateCell cell_16 = new TemplateCell(FactWeight.ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "Q");
                    TemplateCell cell_17 = new TemplateCell(item.Description, null, "R");
                    TemplateCell cell_18 = new TemplateCell(item.SpecialInstructions, null, "S");
                    TemplateCell cell_19 = new TemplateCell(date, null, "T");
                    TemplateCell cell_20 = new TemplateCell(clientLFP, null, "U");
                    TemplateCell cell_21 = new TemplateCell(InitialPrice.ToString("0.00").Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "V");
                    TemplateCell cell_22 = new TemplateCell(ПРС.ToString("0.00").Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "W");
                    TemplateCell cell_23 = new TemplateCell(TotalPrice.ToString("0.00").Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "X");

                    // The total is formatted to two decimals and parsed back, both in the current
                    // culture. SummTotal therefore adds the rounded value shown in column X, not
                    // the raw double.
                    SummTotal += Convert.ToDouble(TotalPrice.ToString("0.00"));

                    List<TemplateCell> cells = new List<TemplateCell>();
                    cells.Add(cell_0);
                    cells.Add(cell_1);
                    cells.Add(cell_2);
                    cells.Add(cell_3);
                    cells.Add(cell_4);
                    cells.Add(cell_5);
                    cells.Add(cell_6);
                    cells.Add(cell_7);
                    cells.Add(cell_8);
                    cells.Add(cell_9);
                    cells.Add(cell_10);
                    cells.Add(cell_11);
                    cells.Add(cell_12);
                    cells.Add(cell_13);
                    cells.Add(cell_14);
                    cells.Add(cell_15);
                    cells.Add(cell_16);
                    cells.Add(cell_17);
                    cells.Add(cell_18);
                    cells.Add(cell_19);
                    cells.Add(cell_20);
                    cells.Add(cell_21);
                    cells.Add(cell_22);
                    cells.Add(cell_23);

                    // The 24 cells A–X form one data row, appended after the section's header row.
                    TemplateRow row2 = new TemplateRow(cells, false);
                    ewm.AddRow("Table", row2);
                    rowNumber++;
                    #endregion
                }
            }

            #region Сбор за объявленную стоимость
            // This header is always added, even when no bill qualifies and no rows follow it.
            TemplateRow row3 = new TemplateRow(true);
            TemplateCell cell3 = new TemplateCell("Услуга: Сбор за объявленную стоимость", null, "A", 0, 23, null);
            row3.AddCell(cell3);
            ewm.AddRow("Table", row3);

            // The threshold comes from ConstantsManager, not ConstantsModel. A bill gets a
            // declared-value row only when its declared value is strictly above it.
            double defaultDeclaredValue = Convert.ToDouble(ConstantsManager.GetByArticul(ConstantsArticul.DefaultDeclaredValue).Value);
            foreach (string service in mainServiceList)
            {
                foreach (BillInInvoice item in list.Where(p => p.ServiceName == service && p.ServiceID.HasValue))
                {
                    // Insurance is read only from the cache the first pass filled. Every bill
                    // iterated here also went through that pass, so the 0 default is reached only
                    // if the cache lacks the bill.
                    double InsurancePercentValue = 0.0;
                    if (insurancePercentValueList.ContainsKey(item.BillID))
                    {
                        InsurancePercentValue = insurancePercentValueList[item.BillID];
                    }

                    // A null DeclaredValue makes the lifted comparison false, so such bills are
                    // skipped.
                    if (item.DeclaredValue > defaultDeclaredValue && item.DeclaredValue.HasValue)
                    {
                        CourierTask task = null;
                        if (cList.ContainsKey(item.BillID))
                        {
                            task = cList[item.BillID];
                        }
                        else
                        {
                            try
                            {
                                // Bills already looked up in the first pass are served from cList,
                                // so this query runs only for bills missing from it.
                                task = CourierTaskModel.GetByObjectID(item.BillID, CourierTaskObjectScope.Bill).Last();
                                cList.Add(item.BillID, task);
                            }
                            catch
                            {
                                cList.Add(item.BillID, null);
                            }
                        }

                        string date = "Не найдено";
                        string clientLFP = "Не найдено";
                        if (task != null)
                        {
                            date = task.ExecutedDateStr;
                            clientLFP = task.ClientLFP;
                        }
                        double VolumeWeight = 0.0;
                        if (item.Width.HasValue && item.Height.HasValue && item.Length.HasValue)
                            VolumeWeight = item.Width.Value * item.Height.Value * item.Length.Value / Convert.ToDouble(c5.Value);
                        double FactWeight = item.Weight ?? 0.0;
                        if (VolumeWeight > FactWeight)
                            FactWeight = VolumeWeight;

                        TemplateCell cell_0 = new TemplateCell(rowNumber.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A");
                        TemplateCell cell_1 = new TemplateCell(item.BillIDPub, null, "B");
                        TemplateCell cell_2 = new TemplateCell(item.AcceptToStoreDateShort, null, "C");
                        TemplateCell cell_3 = new TemplateCell(item.FromName, null, "D");
                        TemplateCell cell_4 = new TemplateCell(item.SenderName, null, "E");
                        TemplateCell cell_5 = new TemplateCell(item.ProjectName, null, "F");
                        TemplateCell cell_6 = new TemplateCell(item.SenderContactName, null, "G");
                        TemplateCell cell_7 = new TemplateCell(item.FromAddress, null, "H");
                        TemplateCell cell_8 = new TemplateCell(item.ContactCompany, null, "I");
                        TemplateCell cell_9 = new TemplateCell(item.ReciverContactName, null, "J");
                        TemplateCell cell_10 = new TemplateCell(item.ToName, null, "K");
                        TemplateCell cell_11 = new TemplateCell(item.ToAddress, null, "L");
                        TemplateCell cell_12 = new TemplateCell(item.CargoTypeName, null, "M");
                        TemplateCell cell_13 = new TemplateCell(item.NumberOfSeats.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "N");
                        TemplateCell cell_14 = new TemplateCell((item.Weight ?? 0.0).ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "O");
                        TemplateCell cell_15 = new TemplateCell(VolumeWeight.ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "P");
                        TemplateCell cell_16 = new TemplateCell(FactWeight.ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "Q");
                        TemplateCell cell_17 = new TemplateCell(item.Description, null, "R");
                        TemplateCell cell_18 = new TemplateCell(item.SpecialInstructions, null, "S");
                        TemplateCell cell_19 = new TemplateCell(date, null, "T");
                        TemplateCell cell_20 = new TemplateCell(clientLFP, null, "U");
                        // In a declared-value row, the insurance value fills both price and total,
                        // and the percentage column is a fixed 0.
                        TemplateCell cell_21 = new TemplateCell(InsurancePercentValue.ToString("0.00").Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "V");
                        TemplateCell cell_22 = new TemplateCell("0", DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "W");
                        TemplateCell cell_23 = new TemplateCell(InsurancePercentValue.ToString("0.00").Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "X");

                        // As in the first pass, the two-decimal value is what gets summed.
                        SummTotal += Convert.ToDouble(InsurancePercentValue.ToString("0.00"));

                        List<TemplateCell> cells = new List<TemplateCell>();
                        cells.Add(cell_0);
                        cells.Add(cell_1);
                        cells.Add(cell_2);
                        cells.Add(cell_3);
                        cells.Add(cell_4);
                        cells.Add(cell_5);
                        cells.Add(cell_6);
                        cells.Add(cell_7);
                        cells.Add(cell_8);
                        cells.Add(cell_9);
                        cells.Add(cell_10);
                        cells.Add(cell_11);
                        cells.Add(cell_12);
                        cells.Add(cell_13);
                        cells.Add(cell_14);
                        cells.Add(cell_15);
                        cells.Add(cell_16);
                        cells.Add(cell_17);
                        cells.Add(cell_18);
                        cells.Add(cell_19);
                        cells.Add(cell_20);
                        cells.Add(cell_21);
                        cells.Add(cell_22);
                        cells.Add(cell_23);

                        TemplateRow row2 = new TemplateRow(cells, false);
                        ewm.AddRow("Table", row2);
                        rowNumber++;
                    }
                }
            }
            #endregion

            #region Доп. услуги
            // One section per distinct extra-service articul, in the dictionary's key order, each
            // headed by that articul's display text.
            foreach (ExServiceArticul exServiceArticulItem in exServiceArticulList.Keys)
            {
                string display = exServiceArticulList[exServiceArticulItem];
                TemplateRow rowExService = new TemplateRow(true);
                TemplateCell cellExService = new TemplateCell("Услуга: " + display, null, "A", 0, 23, null);
                rowExService.AddCell(cellExService);
                ewm.AddRow("Table", rowExService);
                // Picks every row with this articul, whatever its service name or ServiceID.
                foreach (BillInInvoice item in list.Where(p => p.ExServiceArticul == exServiceArticulItem))
                {
                    // An extra service carries no discount: ComputeTarif adds it at full price,
                    // so the line prints and sums its own price.
                    double ExServicePrice = item.ExServicePrice ?? 0.0;

                    CourierTask task = null;
                    if (cList.ContainsKey(item.BillID))
                    {
                        task = cList[item.BillID];
                    }
                    else
                    {
                        try
                        {
                            // Bills seen in earlier passes reuse their cached task or cached null.
                            task = CourierTaskModel.GetByObjectID(item.BillID, CourierTaskObjectScope.Bill).Last();
                            cList.Add(item.BillID, task);
                        }
                        catch
                        {
                            cList.Add(item.BillID, null);
                        }
                    }

                    string date = "Не найдено";
                    string clientLFP = "Не найдено";
                    if (task != null)
                    {
                        date = task.ExecutedDateStr;
                        clientLFP = task.ClientLFP;
                    }
                    double VolumeWeight = 0.0;
                    if (item.Width.HasValue && item.Height.HasValue && item.Length.HasValue)
                        VolumeWeight = item.Width.Value * item.Height.Value * item.Length.Value / Convert.ToDouble(c5.Value);
                    double FactWeight = item.Weight ?? 0.0;
                    if (VolumeWeight > FactWeight)
                        FactWeight = VolumeWeight;

                    TemplateCell cell_0 = new TemplateCell(rowNumber.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A");
                    TemplateCell cell_1 = new TemplateCell(item.BillIDPub, null, "B");
                    TemplateCell cell_2 = new TemplateCell(item.AcceptToStoreDateShort, null, "C");
                    TemplateCell cell_3 = new TemplateCell(item.FromName, null, "D");
                    TemplateCell cell_4 = new TemplateCell(item.SenderName, null, "E");
                    TemplateCell cell_5 = new TemplateCell(item.ProjectName, null, "F");
                    TemplateCell cell_6 = new TemplateCell(item.SenderContactName, null, "G");
                    TemplateCell cell_7 = new TemplateCell(item.FromAddress, null, "H");
                    TemplateCell cell_8 = new TemplateCell(item.ContactCompany, null, "I");
                    TemplateCell cell_9 = new TemplateCell(item.ReciverContactName, null, "J");
                    TemplateCell cell_10 = new TemplateCell(item.ToName, null, "K");
                    TemplateCell cell_11 = new TemplateCell(item.ToAddress, null, "L");
                    TemplateCell cell_12 = new TemplateCell(item.CargoTypeName, null, "M");
                    TemplateCell cell_13 = new TemplateCell(item.NumberOfSeats.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "N");
                    TemplateCell cell_14 = new TemplateCell((item.Weight ?? 0.0).ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "O");
                    TemplateCell cell_15 = new TemplateCell(VolumeWeight.ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "P");
                    TemplateCell cell_16 = new TemplateCell(FactWeight.ToString().Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "Q");
                    TemplateCell cell_17 = new TemplateCell(item.Description, null, "R");
                    TemplateCell cell_18 = new TemplateCell(item.SpecialInstructions, null, "S");
                    TemplateCell cell_19 = new TemplateCell(date, null, "T");
                    TemplateCell cell_20 = new TemplateCell(clientLFP, null, "U");
                    // The extra-service price fills both price and total, with a fixed 0 in the
                    // percentage column.
                    TemplateCell cell_21 = new TemplateCell(ExServicePrice.ToString("0.00").Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "V");
                    TemplateCell cell_22 = new TemplateCell("0", DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "W");
                    TemplateCell cell_23 = new TemplateCell(ExServicePrice.ToString("0.00").Replace(',', '.'), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "X");

                    // Adds the same two-decimal rounded figure printed in column X.
                    SummTotal += Convert.ToDouble(ExServicePrice.ToString("0.00"));

                    List<TemplateCell> cells = new List<TemplateCell>();
                    cells.Add(cell_0);
                    cells.Add(cell_1);
                    cells.Add(cell_2);
                    cells.Add(cell_3);
                    cells.Add(cell_4);
                    cells.Add(cell_5);
                    cells.Add(cell_6);
                    cells.Add(cell_7);
                    cells.Add(cell_8);
                    cells.Add(cell_9);
                    cells.Add(cell_10);
                    cells.Add(cell_11);
                    cells.Add(cell_12);
                    cells.Add(cell_13);
                    cells.Add(cell_14);
                    cells.Add(cell_15);
                    cells.Add(cell_16);
                    cells.Add(cell_17);
                    cells.Add(cell_18);
                    cells.Add(cell_19);
                    cells.Add(cell_20);
                    cells.Add(cell_21);
                    cells.Add(cell_22);
                    cells.Add(cell_23);

                    TemplateRow row2 = new TemplateRow(cells, false);
                    ewm.AddRow("Table", row2);
                    rowNumber++;

                }
            }
            #endregion

            // The grand total goes into the SummTotal placeholder. It uses the default ToString,
            // so it is not fixed to two decimals, though any comma is still swapped for a dot.
            ewm.AddCell("SummTotal", new TemplateCell(SummTotal.ToString().Replace(',', '.')));

            // List.Find gives null when the contragent has no hidden-columns constant, and then no
            // columns are removed.
            Constants c6 = ConstantsModel.GetByScopeAndObjectID(ConstantsScope.Contragent, invoice.ContragentID)
                .Find(p => p.Articul == ConstantsArticul.InvoiceHiddenColumns);
            if (c6 != null)
            {
                string str = c6.Value;
                // A trailing comma is dropped before splitting, so "C,E," reads the same as "C,E".
                if (str[str.Length - 1] == ',')
                    str = str.Substring(0, str.Length - 1);

                List<int> ints = new List<int>();
                foreach (string item in str.Split(','))
                {
                    try
                    {
                        // An entry that GetColumnNumber rejects by throwing is skipped, and the
                        // remaining entries still count.
                        int i = DefinedNameVal.GetColumnNumber(item);
                        ints.Add(i);
                    }
                    catch { }
                }

                if (ints.Count > 0)
                {
                    int shift = 0;
                    // Sorting puts the columns in ascending order, so the shift below counts only
                    // columns to the left of each one.
                    ints.Sort();
                    foreach (int item1 in ints)
                    {
                        // Each column number is reduced by the count of columns queued before it.
                        // Entries numbered 3 and 5 yield the letters for 3 and 4, which fits
                        // removing the columns one at a time from left to right. The unshifted
                        // number is the key.
                        string letter = DefinedNameVal.GetColumnLetter((item1 - shift));
                        ewm.AddColumnToRemove(item1.ToString(), new TemplateColumnsToRemove(letter));
                        shift++;
                    }
                }
            }

            
            
            // Parse renders the template with all cells, rows and column removals into the file
            // bytes.
            byte[] data = ewm.Parse();
            DateTime currentTime = DateTime.Now;
            // The name uses the current local time with unpadded parts, so minute 7 prints as "7"
            // and not "07".
            string name = "Счет №" + invoice.ID + " от " + currentTime.Year + "-" + currentTime.Month + "-" + currentTime.Day + " " + currentTime.Hour + "-" + currentTime.Minute;
            // The file type and description are copied from the template the data came from.
            Documents document = new Documents(articul, 0, scope, data, dt.FileType, name, dt.Description);
            return document;
        }
    }
}
