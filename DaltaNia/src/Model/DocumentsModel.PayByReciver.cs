/*
 * Builds a report of bills to be paid by the receiver. The input is a parameter dictionary holding
 * a period string, a list of Bill objects and a CSV flag. For each bill the method computes
 * volumetric weight, chargeable weight, the sum of extra services, an insurance fee and a discount
 * percentage. It then either appends a semicolon-separated line to a text buffer or adds a row of
 * cells to a spreadsheet template. Requests and agent names are cached by ID across bills, and
 * both branches total DiscountPrice and wrap the output in a Documents object named after the
 * template and the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.ExcelWriterClasses;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {
        /// <summary>
        /// Expects dict to hold the keys "period", "bills" (a List&lt;Bill&gt;) and "usecsv"; a
        /// missing key throws KeyNotFoundException. The articul selects both the template and the
        /// display name used for the resulting document.
        /// </summary>
        private static Documents CreateReportPayByReciver(Dictionary<string, object> dict, DocumentTemplatesArticul articul)
        {
            //получение шаблона
            string period = dict["period"].ToString();
            // The as-cast yields null rather than throwing when the stored value is not a
            // List<Bill>, so the type must match exactly.
            List<Bill> billList = dict["bills"] as List<Bill>;
            // Convert.ToBoolean accepts a bool or the strings "True"/"False" in any case; any
            // other string throws FormatException.
            Boolean useCSV = Convert.ToBoolean(dict["usecsv"]);
            DocumentTemplates template = DocumentTemplatesModel.GetByArticul(articul);
            // The manager holds the template bytes; cells and rows registered on it are only
            // written into the file when Parse is called at the end of the table branch.
            ExcelWriterManager ewm = new ExcelWriterManager(template.FileData);

            TemplateCell tc = new TemplateCell(period);
            // Fills the template placeholder named "Period" with the raw period string.
            ewm.AddCell("Period", tc);

            Dictionary<Int32, Request> reqDict = new Dictionary<Int32, Request>(); //кэш заявок
            Dictionary<Int32, String> agentDict = new Dictionary<Int32, string>(); //кэш имен агентов

            // Read once before the loop; its Value is converted to double for each bill and used
            // as the divisor for length × width × height.
            Constants cVW = ConstantsModel.GetByArticul(ConstantsArticul.VolumeWeightDenominator); //коэффициент для расчета объемного веса

            if(useCSV == true)
            {
                //данные в CSV файле
                Int32 rowI = 1;
                Double SummTotal = 0;

                System.Text.StringBuilder csvBuilder = new System.Text.StringBuilder();

                // Header of 20 columns, separated by semicolons; the per-bill lines below append
                // fields in exactly this order, so any column change must be made in both places.
                csvBuilder.Append("п/п;");
                csvBuilder.Append("Номер накладной;");
                csvBuilder.Append("Дата приема груза;");
                csvBuilder.Append("Клиент;");
                csvBuilder.Append("Агент;");
                csvBuilder.Append("Город отправки;");
                csvBuilder.Append("Отправитель;");
                csvBuilder.Append("Получатель;");
                csvBuilder.Append("Город доставки;");
                csvBuilder.Append("Вид груза;");
                csvBuilder.Append("Количество мест;");
                csvBuilder.Append("Вес реальный (кг);");
                csvBuilder.Append("Вес объемный (кг);");
                csvBuilder.Append("Вес расчетный (кг);");
                csvBuilder.Append("Тариф без скидки (RUB);");
                csvBuilder.Append("Скидка (%);");
                csvBuilder.Append("Стоимость услуги со скидкой (RUB);");
                csvBuilder.Append("Объявленная стоимость (RUB);");
                csvBuilder.Append("Сбор за объявленную стоимость (RUB);");
                csvBuilder.Append("Итого к оплате с получателя (RUB)");
                csvBuilder.Append("\n");

                foreach (Bill b in billList)
                {
                    //данные накладной
                    Bill curBill = b;

                    Request curReq = null;
                    // The first bill seen with a given RequestID supplies the Request object;
                    // later bills with the same ID reuse that cached instance instead of reading
                    // curBill.Request.
                    if (!reqDict.ContainsKey(curBill.RequestID))
                    {
                        curReq = curBill.Request;
                        reqDict.Add(curBill.RequestID, curReq); //ключ - ID заявки
                    }
                    else
                    {
                        curReq = reqDict[curBill.RequestID];
                    }

                    //объемный вес
                    Double volWeight = 0;

                    // Volumetric weight is computed only when all three dimensions are set,
                    // otherwise it stays 0. Example: 40 × 30 × 20 with a denominator of 5000 gives
                    // 24000 / 5000 = 4.8.
                    if (curBill.Width != null && curBill.Height != null && curBill.Length != null)
                    {
                        volWeight = curBill.Width.Value * curBill.Height.Value * curBill.Length.Value / Convert.ToDouble(cVW.Value);
                    }

                    //расчетный вес
                    Double calcWeight = curBill.Weight ?? 0;

                    // Chargeable weight is the larger of actual and volumetric weight: actual 3
                    // and volumetric 4.8 give 4.8; a null Weight counts as 0, so the volumetric
                    // value wins whenever it is positive.
                    if (volWeight > calcWeight)
                    {
                        calcWeight = volWeight;
                    }

                    //прочие услуги
                    Double ExServPrice = 0;
                    // Adds up the Price of every extra service recorded for this bill; with no
                    // services the sum stays 0.
                    List<BillExService> exServList = BillExServiceModel.GetByBillID(curBill.ID);
                    foreach (BillExService bes in exServList)
                    {
                        BillExService curBES = bes;
                        ExServPrice += curBES.Price;
                    }

                    //оплата за страхование
                    Double InsPrice = 0;

                    if (curBill.DeclaredValue != null && curBill.ServiceID != null)
                    {
                        // The returned value is treated below as a money amount: it is added into
                        // the discount formula and subtracted from InitialPrice.
                        InsPrice = ServiceTarifModel.GetInsurancePercent(curBill.DeclaredValue.Value, curBill.ServiceID.Value);
                    }

                    //скидка в %
                    Int32 DiscPercent = 0;

                    try
                    {
                        // Example: InitialPrice 1000, DiscountPrice 900, insurance 20, extra
                        // services 30 gives (20 + 1000 − 900 + 30) × 100 / 1000 = 15.
                        // Convert.ToInt32 rounds to the nearest integer, with halves going to
                        // even. A null or zero InitialPrice makes the double division produce
                        // Infinity or NaN, which Convert.ToInt32 rejects with OverflowException;
                        // the catch then leaves DiscPercent at 0.
                        DiscPercent = Convert.ToInt32(((InsPrice + (curBill.InitialPrice ?? 0) - (curBill.DiscountPrice ?? 0) + ExServPrice) * 100) / (curBill.InitialPrice ?? 0));
                    }
                    catch
                    {
                        //деления нет
                    }

                    // Tariff without insurance and extra services; continuing the example, 1000 −
                    // 20 − 30 = 950.
                    Double noDiscPrice = (curBill.InitialPrice ?? 0) - InsPrice - ExServPrice;
                    // Applies the percentage to that tariff: 950 − (950 / 100 × 15) = 807.5.
                    Double noDiscPriceWithDisc = noDiscPrice - ((noDiscPrice / 100) * DiscPercent);

                    // Row number starts at 1 and increases once per bill, matching the first
                    // header column.
                    csvBuilder.Append(rowI.ToString() + ";");
                    // The bill number is prefixed with "№ " and is not passed through
                    // PrepareToCSV.
                    csvBuilder.Append("№ " + curBill.IDPub + ";");
                    csvBuilder.Append(PrepareToCSV(curBill.AcceptToStoreDateFull) + ";");
                    csvBuilder.Append(PrepareToCSV(curBill.ClientName) + ";");

                    String agentName = String.Empty;
                    // Bills without a consolidation agent get an empty agent column; otherwise the
                    // name is fetched through ContragentModel once per agent ID and then served
                    // from agentDict.
                    if (curBill.ConsolidationAgentID != null)
                    {
                        if (agentDict.ContainsKey(curBill.ConsolidationAgentID.Value))
                        {
                            agentName = agentDict[curBill.ConsolidationAgentID.Value];
                        }
                        else
                        {
                            Contragent Agent = ContragentModel.GetById(curBill.ConsolidationAgentID.Value, true);
                            agentName = Agent.Name;
                            agentDict.Add(curBill.ConsolidationAgentID.Value, agentName);
                        }
                    }

                    csvBuilder.Append(PrepareToCSV(agentName) + ";");
                    csvBuilder.Append(PrepareToCSV(curBill.PlaceFromNameShort) + ";");
                    csvBuilder.Append(PrepareToCSV(curReq.SenderName) + ";");
                    csvBuilder.Append(PrepareToCSV(curBill.ContactName) + ";");
                    csvBuilder.Append(PrepareToCSV(curBill.PlaceToNameShort) + ";");
                    csvBuilder.Append(PrepareToCSV(curBill.CargoTypeName) + ";");
                    csvBuilder.Append(PrepareToCSV((curBill.NumberOfSeats ?? 0).ToString()) + ";");
                    // Decimal points are turned into commas so that numbers read as decimals in a
                    // comma-decimal locale; any semicolon removed later by PrepareToCSV cannot
                    // appear in these numeric strings anyway.
                    csvBuilder.Append(PrepareToCSV((curBill.Weight ?? 0).ToString().Replace(".", ",")) + ";");
                    csvBuilder.Append(PrepareToCSV(volWeight.ToString().Replace(".", ",")) + ";");
                    csvBuilder.Append(PrepareToCSV(calcWeight.ToString().Replace(".", ",")) + ";");
                    csvBuilder.Append(PrepareToCSV(noDiscPrice.ToString("0.00").Replace(".", ",")) + ";");
                    // DiscPercent is an integer, so the "0.00" format only adds a zero fraction,
                    // e.g. 15 becomes 15.00 (or 15,00 under a comma culture).
                    csvBuilder.Append(PrepareToCSV(DiscPercent.ToString("0.00").Replace(".", ",")) + ";");
                    csvBuilder.Append(PrepareToCSV(noDiscPriceWithDisc.ToString("0.00").Replace(".", ",")) + ";");
                    csvBuilder.Append(PrepareToCSV((curBill.DeclaredValue ?? 0).ToString().Replace(".", ",")) + ";");
                    csvBuilder.Append(PrepareToCSV(InsPrice.ToString("0.00").Replace(".", ",")) + ";");
                    csvBuilder.Append(PrepareToCSV((curBill.DiscountPrice ?? 0).ToString("0.00").Replace(".", ",")) + ";");
                    csvBuilder.Append("\n");
                    
                    // Rounds DiscountPrice to two decimals by formatting and parsing back under
                    // the current culture; the total is the sum of the last column, the amount
                    // payable by the receiver.
                    SummTotal += Convert.ToDouble((curBill.DiscountPrice ?? 0).ToString("0.00"));

                    rowI++;
                }

                // The total goes on its own line after all bill lines and is formatted with the
                // default ToString, not "0.00".
                csvBuilder.AppendLine("Итого (руб.):" + SummTotal.ToString());
                // Encodes the text in Windows code page 1251 (Cyrillic) so that the Russian
                // headers keep their characters.
                Byte[] csvData = System.Text.Encoding.GetEncoding(1251).GetBytes(csvBuilder.ToString());
                DateTime curDT = DateTime.Now;
                // The name is the template display name plus the current year, month, day, hour
                // and minute, written without zero padding.
                String ObservName = Manager.DocumentTemplatesManager.GetArticulStrDisplay(articul) + " от " + curDT.Year + "-" + curDT.Month + "-" + curDT.Day + " " + curDT.Hour + "-" + curDT.Minute;

                // The CSV result always uses the CSV file type and an empty description, whatever
                // the loaded template declares.
                Documents csvModel = new Documents(articul, 0, DocumentTemplatesScope.CourierTask, csvData, DocumentTemplatesFileType.CSV, ObservName, String.Empty);
                return csvModel;
            }
            else
            {
                //данные в табличной форме
                Int32 rowI = 1;
                Double SummTotal = 0;
                // Repeats the same per-bill calculations as the CSV branch, including the shared
                // request and agent caches, but emits template cells instead of text.
                foreach(Bill b in billList)
                {
                    //данные накладной
                    Bill curBill = b;
                    
                    Request curReq = null;
                    if (!reqDict.ContainsKey(curBill.RequestID))
                    {
                        curReq = curBill.Request;
                        reqDict.Add(curBill.RequestID, curReq); //ключ - ID заявки
                    }
                    else
                    {
                        curReq = reqDict[curBill.RequestID];
                    }

                    //объемный вес
                    Double volWeight = 0;

                    if (curBill.Width != null && curBill.Height != null && curBill.Length != null)
                    {
                        volWeight = curBill.Width.Value * curBill.Height.Value * curBill.Length.Value / Convert.ToDouble(cVW.Value);
                    }

                    //расчетный вес
                    Double calcWeight = curBill.Weight ?? 0;

                    if (volWeight > calcWeight)
                    {
                        calcWeight = volWeight;
                    }

                    //прочие услуги
                    Double ExServPrice = 0;
                    List<BillExService> exServList = BillExServiceModel.GetByBillID(curBill.ID);
                    foreach(BillExService bes in exServList)
                    {
                        BillExService curBES = bes;
                        ExServPrice += curBES.Price;
                    }

                    //оплата за страхование
                    Double InsPrice = 0;
                    
                    if (curBill.DeclaredValue != null && curBill.ServiceID != null)
                    {
                        InsPrice = ServiceTarifModel.GetInsurancePercent(curBill.DeclaredValue.Value, curBill.ServiceID.Value);
                    }

                    //скидка в %
                    Int32 DiscPercent = 0;

                    try
                    {
                        DiscPercent = Convert.ToInt32(((InsPrice + (curBill.InitialPrice ?? 0) - (curBill.DiscountPrice ?? 0) + ExServPrice) * 100) / (curBill.InitialPrice ?? 0));
                    }
                    catch
                    {
                        //деления нет
                    }

                    Double noDiscPrice = (curBill.InitialPrice ?? 0) - InsPrice - ExServPrice;
                    Double noDiscPriceWithDisc = noDiscPrice - ((noDiscPrice / 100) * DiscPercent);

                    //подготовка строки
                    TemplateCell tc1 = new TemplateCell(rowI.ToString(), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "A");
                    // Text cells pass a null value type and a column letter; columns A to T follow
                    // the same order as the CSV header.
                    TemplateCell tc2 = new TemplateCell(curBill.IDPub, null, "B");
                    TemplateCell tc3 = new TemplateCell(curBill.AcceptToStoreDateFull, null, "C");
                    TemplateCell tc4 = new TemplateCell(curBill.ClientName, null, "D");

                    String agentName = String.Empty;
                    if (curBill.ConsolidationAgentID != null)
                    {
                        if (agentDict.ContainsKey(curBill.ConsolidationAgentID.Value))
                        {
                            agentName = agentDict[curBill.ConsolidationAgentID.Value];
                        }
                        else
                        {
                            Contragent Agent = ContragentModel.GetById(curBill.ConsolidationAgentID.Value, true);
                            agentName = Agent.Name;
                            agentDict.Add(curBill.ConsolidationAgentID.Value, agentName);
                        }
                    }

                    TemplateCell tc5 = new TemplateCell(agentName, null, "E");
                    TemplateCell tc6 = new TemplateCell(curBill.PlaceFromNameShort, null, "F");
                    TemplateCell tc7 = new TemplateCell(curReq.SenderName, null, "G");
                    TemplateCell tc8 = new TemplateCell(curBill.ContactName, null, "H");
                    TemplateCell tc9 = new TemplateCell(curBill.PlaceToNameShort, null, "I");
                    TemplateCell tc10 = new TemplateCell(curBill.CargoTypeName, null, "J");
                    // Numeric cells get a dot as decimal separator regardless of the current
                    // culture, because commas produced by a comma-decimal culture are replaced.
                    TemplateCell tc11 = new TemplateCell((curBill.NumberOfSeats ?? 0).ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "K");
                    TemplateCell tc12 = new TemplateCell((curBill.Weight ?? 0).ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "L");
                    TemplateCell tc13 = new TemplateCell(volWeight.ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "M");
                    TemplateCell tc14 = new TemplateCell(calcWeight.ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "N");
                    TemplateCell tc15 = new TemplateCell(noDiscPrice.ToString("0.00").Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "O");
                    TemplateCell tc16 = new TemplateCell(DiscPercent.ToString("0.00").Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "P");
                    TemplateCell tc17 = new TemplateCell(noDiscPriceWithDisc.ToString("0.00").Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "Q");
                    TemplateCell tc18 = new TemplateCell((curBill.DeclaredValue ?? 0).ToString().Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "R");
                    TemplateCell tc19 = new TemplateCell(InsPrice.ToString("0.00").Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "S");
                    TemplateCell tc20 = new TemplateCell((curBill.DiscountPrice ?? 0).ToString("0.00").Replace(",", "."), DocumentFormat.OpenXml.Spreadsheet.CellValues.Number, "T");

                    List<TemplateCell> rowData = new List<TemplateCell>();

                    rowData.Add(tc1);
                    rowData.Add(tc2);
                    rowData.Add(tc3);
                    rowData.Add(tc4);
                    rowData.Add(tc5);
                    rowData.Add(tc6);
                    rowData.Add(tc7);
                    rowData.Add(tc8);
                    rowData.Add(tc9);
                    rowData.Add(tc10);
                    rowData.Add(tc11);
                    rowData.Add(tc12);
                    rowData.Add(tc13);
                    rowData.Add(tc14);
                    rowData.Add(tc15);
                    rowData.Add(tc16);
                    rowData.Add(tc17);
                    rowData.Add(tc18);
                    rowData.Add(tc19);
                    rowData.Add(tc20);

                    // All 20 cells form one row appended to the template region named "Table", one
                    // row per bill in billList order.
                    TemplateRow tr = new TemplateRow(rowData);
                    ewm.AddRow("Table", tr);

                    rowI++;
                    // Same total as in the CSV branch: DiscountPrice rounded to two decimals
                    // through a culture-dependent string round trip.
                    SummTotal += Convert.ToDouble((curBill.DiscountPrice ?? 0).ToString("0.00"));
                }

                // The total is formatted to two decimals with a dot separator and placed in the
                // "TotalSumm" placeholder.
                TemplateCell tcSummTotal = new TemplateCell(SummTotal.ToString("0.00").Replace(",", "."));

                ewm.AddCell("TotalSumm", tcSummTotal);

                // Parse renders the template with every registered cell and row into the final
                // file bytes.
                Byte[] docData = ewm.Parse();
                DateTime curDT = DateTime.Now;
                String ObservName = Manager.DocumentTemplatesManager.GetArticulStrDisplay(articul) + " от " + curDT.Year + "-" + curDT.Month + "-" + curDT.Day + " " + curDT.Hour + "-" + curDT.Minute;

                // Unlike the CSV branch, the file type and description are taken from the loaded
                // template.
                Documents docModel = new Documents(articul, 0, DocumentTemplatesScope.CourierTask, docData, template.FileType, ObservName, template.Description);
                return docModel;
            }
        }

        //метод для правильного приведения данных к виду, годному для использования в CSV формате (забота от пользовательских входных данных)
        private static String PrepareToCSV(String text)
        {
            // Null becomes an empty string. Carriage returns and line feeds are removed so that
            // each bill stays on one line, and semicolons are turned into commas so that user text
            // cannot shift the 20 columns.
            return (text ?? String.Empty).Replace("\n", "").Replace("\r", "").Replace(";", ",");
        }
    }
}
