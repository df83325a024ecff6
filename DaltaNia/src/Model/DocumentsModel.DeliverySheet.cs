/*
 * Builds a courier delivery routing sheet as an Excel file. The dictionary supplies the task list
 * and the author, basis and office texts. The code checks that every task has the same courier,
 * then loads the template bytes for the articul into an ExcelWriterManager. It adds one templated
 * row per task to a named table and fills named single cells with totals and courier data. Parse
 * then produces the file bytes, which are wrapped in a Documents object under a generated file
 * name.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using DaltaNia.Data;
using DaltaNia.ExcelWriterClasses;
using DaltaNia.Manager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaltaNia.Model
{
    /// <summary>
    /// Формирование документов
    /// </summary>
    public partial class DocumentsModel
    {
        /// <summary>
        /// Создание маршрутного листа из последовательности задач. Вся последовательность относится к одному курьеру.
        /// Операция доставки
        /// </summary>
        /// <param name="dict">Информация на основе которой создается отчет. Содержит последовательность задач. Также время создания отчета, кем создан, куда.</param>
        /// <param name="articul">Артикул шаблона.</param>
        /// <returns>Документ содержащий маршрутный лист.</returns>
        private static Documents CreateCourierTaskRoutingSheetDelivery(Dictionary<string, object> dict, DocumentTemplatesArticul articul)
        {
            // The as cast yields null when "Tasks" is not a List<CourierTask>, which leads to the
            // "list not passed" exception below; a missing key throws from the dictionary indexer
            // before that.
            var possibleCouriertasksCollection = dict["Tasks"] as List<CourierTask>;
            string author = dict["Author"].ToString();
            string basis = dict["Basis"].ToString();
            string office = dict["Office"].ToString();
            if (possibleCouriertasksCollection != null)
            {
                // An empty list fails the Count test and gets the same one-courier message as a
                // mixed list; tasks with CourierID 5, 5, 7 form two groups and are rejected.
                if (possibleCouriertasksCollection.Count > 0 && possibleCouriertasksCollection.GroupBy(p => p.CourierID).Count() == 1)
                {
                    var couriertasksCollection = possibleCouriertasksCollection;
                    // Taking the courier from the first task is enough because the check above
                    // proved all tasks share one CourierID.
                    var courier = couriertasksCollection[0].Courier;
                    var scope = DocumentTemplatesScope.CourierTask;
                    var documentData = DocumentTemplatesModel.GetByArticul(articul);
                    var excelManager = new ExcelWriterManager(documentData.FileData);
                    // Records are numbered from 1 in list order, and the two totals accumulate
                    // only non-null task values.
                    var recordNumber = 1;
                    var totalWeight = 0.0;
                    var totalNumberOfSeats = 0;

                    foreach (var couriertask in couriertasksCollection)
                    {
                        // Cells sharing a column letter, such as B, E and J, differ in the fourth
                        // argument (0 or 1).
                        var recordNumberCell = new TemplateCell(recordNumber.ToString(), CellValues.Number, "A", 0, null, 2);
                        var objectIDDisplayCell = new TemplateCell(couriertask.ObjectIDDisplay, null, "B", 0, 3, null);
                        var isHighPriorityStringCell = new TemplateCell(couriertask.IsHighPriorityString, null, "B", 1);
                        var numberOfSeatsCell = string.Empty;
                        // A null seat count leaves the cell empty and adds nothing, so seats 2,
                        // null, 3 give a total of 5.
                        if (couriertask.NumberOfSeats != null)
                        {
                            numberOfSeatsCell = couriertask.NumberOfSeats.ToString();
                            totalNumberOfSeats += couriertask.NumberOfSeats.Value;
                        }
                        var tcQuantity = new TemplateCell(numberOfSeatsCell, CellValues.Number, "C", 1);
                        var weightCell = string.Empty;
                        if (couriertask.Weight != null)
                        {
                            weightCell = couriertask.Weight.Value.ToString();
                            totalWeight += couriertask.Weight.Value;
                        }
                        // ToString follows the current culture, so on a comma-decimal culture 1.5
                        // becomes "1,5"; the replace turns it into "1.5" for the Number cell.
                        var tcBarcode = new TemplateCell(weightCell.Replace(",", "."), CellValues.Number, "D", 1);
                        var tcAuthor = new TemplateCell(couriertask.ContactCompany, null, "E", 0);
                        var tcBarcode2 = new TemplateCell(couriertask.ContactName, null, "F", 0);
                        var tcBarcode2id = new TemplateCell(couriertask.PlaceName, null, "G", 0);
                        var paySummCell = string.Empty;
                        if (couriertask.PaySumm != null)
                        {
                            paySummCell = couriertask.PaySumm.Value.ToString();
                        }
                        var tcPaySumm = new TemplateCell(paySummCell, null, "H", 0);
                        var addressCell = new TemplateCell(couriertask.Address, null, "E", 1, 4, null);
                        // Description and contact phone are joined with a newline into one cell.
                        var tmDescription = new TemplateCell(couriertask.Description + "\n тел.:" + couriertask.ContactPhone, null, "I", 0, null, 2);
                        var tcAddress = new TemplateCell(string.Empty, null, "J", 0);
                        var tcAddressFontSize = new TemplateCell(string.Empty, null, "J", 1);

                        var newRow = new List<TemplateCell>();
                        newRow.Add(recordNumberCell);
                        newRow.Add(objectIDDisplayCell);
                        newRow.Add(isHighPriorityStringCell);
                        newRow.Add(tcQuantity);
                        newRow.Add(tcBarcode);
                        newRow.Add(tcAuthor);
                        newRow.Add(tcBarcode2);
                        newRow.Add(tcBarcode2id);
                        newRow.Add(tcPaySumm);
                        newRow.Add(addressCell);
                        newRow.Add(tmDescription);
                        newRow.Add(tcAddress);
                        newRow.Add(tcAddressFontSize);


                        // Each row is appended to the "DeliveryTable" region in loop order, so
                        // record numbers match the list order.
                        excelManager.AddRow("DeliveryTable", new TemplateRow(newRow));

                        recordNumber++;
                    }

                    // The courier's LFP is written to two named cells, one at the top and one at
                    // the bottom of the sheet.
                    excelManager.AddCell("CourierTop", new TemplateCell(courier.LFP));
                    excelManager.AddCell("CourierBottom", new TemplateCell(courier.LFP));


                    // The total weight gets the same comma-to-dot replacement as the per-row
                    // weights.
                    excelManager.AddCell("TotalWeight", new TemplateCell(totalWeight.ToString().Replace(",", "."), CellValues.Number));
                    excelManager.AddCell("TotalNumberOfSeats", new TemplateCell(totalNumberOfSeats.ToString(), CellValues.Number));
                    // BillCount is simply the number of tasks, one per row added above.
                    excelManager.AddCell("BillCount", new TemplateCell(possibleCouriertasksCollection.Count().ToString(), CellValues.Number));
                    excelManager.AddCell("Author", new TemplateCell(author));
                    excelManager.AddCell("Basis", new TemplateCell(basis));
                    excelManager.AddCell("Office", new TemplateCell(office));
                    excelManager.AddCell("BarCode", new TemplateCell(courier.PrintID, CellValues.Number));
                    // CreateDate uses the current culture's short date and time formats.
                    excelManager.AddCell("CreateDate", new TemplateCell(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()));

                    // All AddRow and AddCell calls come before Parse, whose result is the finished
                    // file content.
                    var fileData = excelManager.Parse();

                    // The time is read again here, so the file name and the CreateDate cell can
                    // differ if a minute boundary passes between the reads.
                    var createDateTime = DateTime.Now;
                    // Date and time parts are not zero-padded, so 9:05 appears as "9-5" in the
                    // name.
                    string fileName = DocumentTemplatesManager.GetArticulStrDisplay(articul) + " " + possibleCouriertasksCollection[0].CourierLFP + " от " + createDateTime.Year + "-" + createDateTime.Month + "-" + createDateTime.Day + " " + createDateTime.Hour + "-" + createDateTime.Minute;

                    // The file type and description come from the template record; the scope is
                    // fixed to CourierTask.
                    var par = new Documents(articul, 0, scope, fileData, documentData.FileType, fileName, documentData.Description);
                    return par;
                }
                else
                    throw new Exception("В последовательности задач должен быть указан только один курьер");
            }
            else
                throw new Exception("Список задач не передан");

        }

    }
}
