/*
 * Builds spreadsheet documents for bills and consolidations by filling stored templates. Each
 * method looks up a template by articul, wraps its file bytes in an ExcelWriterManager, queues
 * values either as repeated template rows (AddRow) or as named placeholders (AddCell), then calls
 * Parse once to get the finished bytes. Those bytes are wrapped in a Data.Documents together with
 * the articul, the owning object's ID, the scope and the template's file type and description. The
 * three consolidation methods expect objDict to hold a Data.Consolidation under the key
 * "Consolidation"; the dictionary indexer throws KeyNotFoundException if that key is absent.
 * Contragents are loaded through ContragentModel.GetById, and a non-empty long name is preferred
 * over the short name.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using DaltaNia.ExcelWriterClasses;
using DaltaNia.Utils;
using System;
using System.Collections.Generic;

namespace DaltaNia.Model
{
    public partial class DocumentsModel
    {        
        /// <summary>
        /// Create wabill label document
        /// </summary>
        /// <param name="bObj">Bill object</param>
        /// <param name="scope">Document scope</param>
        /// <param name="articul">Document articul</param>
        /// <returns>Document</returns>
        private static Data.Documents CreateBillLabel(Data.Bill bObj, Data.DocumentTemplatesScope scope,
            Data.DocumentTemplatesArticul articul)
        {
            // The template must exist for this articul; its FileData seeds the writer and its
            // FileType and Description are copied into the result.
            Data.DocumentTemplates t = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager emw = new ExcelWriterManager(t.FileData);

            // Only the Request's ContactAddress is read from it, in the loop below.
            Data.Request r = bObj.Request;

            // One label block is emitted per seat. A null, zero or negative NumberOfSeats adds no
            // rows, so Parse then runs on an unchanged template. For example, 3 seats produce
            // blocks numbered "1 из 3", "2 из 3" and "3 из 3".
            for (int i = 1; bObj.NumberOfSeats != null && i <= bObj.NumberOfSeats.Value; i++)
            {
                // A fresh list is needed for every seat because each list becomes one TemplateRow
                // added to the same sheet.
                List<TemplateCell> cells = new List<TemplateCell>();

                // The public bill ID is written into two cells of the block.
                cells.Add(new TemplateCell(bObj.IDPub, null, "A", 0, 3));
                cells.Add(new TemplateCell(bObj.IDPub, null, "A", 1, 3));
                cells.Add(new TemplateCell(string.Empty, null, "D", 0, 2));
                cells.Add(new TemplateCell("www.courier-company.example \n 8 (000)00-00-000 \n 8 (800)000-00-00", null, "D", 1, 2));

                // The seat index and the total seat count are typed as numbers, with the word "из"
                // between them, giving the "seat i of n" line.
                cells.Add(new TemplateCell(i.ToString(), CellValues.Number, "A", 2, null, 2));
                cells.Add(new TemplateCell("из", null, "B", 2, null, 2));
                cells.Add(new TemplateCell(bObj.NumberOfSeats.Value.ToString(), CellValues.Number, "C", 2, null, 2));

                cells.Add(new TemplateCell("Вес места", null, "D", 2));
                cells.Add(new TemplateCell("Общий вес груза", null, "E", 2));

                cells.Add(new TemplateCell(string.Empty, null, "D", 3));

                // The weight is left empty when the bill has none, so the numeric cell is blank.
                string tmpWeight = string.Empty;
                // Under a culture that uses a comma decimal separator, a weight such as 12,5
                // becomes "12.5", so the value placed in the Number cell always uses a dot.
                if (bObj.Weight != null) tmpWeight = bObj.Weight.Value.ToString().Replace(',', '.');

                cells.Add(new TemplateCell(tmpWeight, CellValues.Number, "E", 3));

                // A null or empty description falls back to fixed placeholder text, so the
                // description row is never blank.
                if (!string.IsNullOrEmpty(bObj.Description))
                {
                    cells.Add(new TemplateCell(bObj.Description, null, "A", 4, 5));
                }
                else
                {
                    cells.Add(new TemplateCell("Описание отсутствует", null, "A", 4, 5));
                }

                // This is the request's contact address, while the recipient address two rows down
                // comes from the bill itself.
                cells.Add(new TemplateCell(r.ContactAddress, null, "A", 5, 5));

                cells.Add(new TemplateCell("Получатель", null, "A", 6, 2));
                cells.Add(new TemplateCell(bObj.ContactCompany, null, "C", 6, 3));

                cells.Add(new TemplateCell(bObj.ContactAddress, null, "A", 7, 5));

                // Rows 8 to 18 each get an empty cell so every block reserves the same height on
                // the sheet.
                cells.Add(new TemplateCell(string.Empty, null, "A", 8, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 9, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 10, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 11, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 12, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 13, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 14, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 15, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 16, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 17, 5));
                cells.Add(new TemplateCell(string.Empty, null, "A", 18, 5));


                // All blocks go to the "WayBillLabel" sheet and are appended one after another
                // across loop iterations.
                emw.AddRow("WayBillLabel", new TemplateRow(cells, false));
            }
            

            // Parse is called once, after all rows are queued, and produces the document bytes.
            byte[] bytes = emw.Parse();

            string docId = "Накладная марка " + bObj.IDPub;

            // The bill's internal ID, not its public ID, links the document to its owner.
            Data.Documents d = new Data.Documents(articul, bObj.ID, scope, bytes, t.FileType, docId, t.Description);

            return d;
        }

        /// <summary>
        /// Create Vnukovo Cargo document
        /// </summary>
        /// <param name="objDict">Keyed collection of objects</param>
        /// <param name="scope">Document scope</param>
        /// <param name="articul">Document articul</param>
        /// <returns>Document</returns>
        private static Data.Documents CreateConsolidationVnukovoCargo(Dictionary<string, object> objDict,
           Data.DocumentTemplatesScope scope, Data.DocumentTemplatesArticul articul)
        {
            Data.Consolidation c = objDict["Consolidation"] as Data.Consolidation;

            Data.DocumentTemplates t = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager emw = new ExcelWriterManager(t.FileData);

            // The agent is loaded by the consolidation's AgentID with the same second argument
            // used for every contragent lookup here.
            Data.Contragent agent = ContragentModel.GetById(c.AgentID, true);

            string an = agent.Name;
            // A null or empty LongName keeps the short Name.
            if (agent.LongName != null && agent.LongName != string.Empty) an = agent.LongName;
            // The agent's name, physical address and phone share one placeholder, separated by two
            // spaces, e.g. "Name  Address  Phone". A null part is concatenated as an empty string.
            an += "  " + agent.PhysicalAddress;
            an += "  " + agent.Phone;

            emw.AddCell("Agent", new TemplateCell(an));
            emw.AddCell("CityTo", new TemplateCell(c.PlaceToName));
            emw.AddCell("NumberOfSeats", new TemplateCell(c.NumberOfSeats.ToString()));
            // The weight is written with the current culture's formatting, unlike the bill label,
            // which replaces commas with dots.
            emw.AddCell("Weight", new TemplateCell(c.Weight.ToString()));
            emw.AddCell("Description", new TemplateCell(c.Description));
            emw.AddCell("CarrierBillNumber", new TemplateCell(c.CarrierBillID));            

            // All placeholders have been queued before the template is rendered.
            byte[] bytes = emw.Parse();

            string docId = "Бланк для Внуково Карго " + c.ID;

            Data.Documents d = new Data.Documents(articul, c.ID, scope, bytes, t.FileType, docId, t.Description);

            return d;
        }

        /// <summary>
        /// Create consolidation label document
        /// </summary>
        /// <param name="objDict">Keyed collection of objects</param>
        /// <param name="scope">Document scope</param>
        /// <param name="articul">Document articul</param>
        /// <returns>Document</returns>
        private static Data.Documents CreateConsolidationLabel(Dictionary<string, object> objDict, Data.DocumentTemplatesScope scope,
            Data.DocumentTemplatesArticul articul)
        {
            Data.Consolidation c = objDict["Consolidation"] as Data.Consolidation;

            Data.DocumentTemplates t = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager emw = new ExcelWriterManager(t.FileData);

            Data.Contragent agent = ContragentModel.GetById(c.AgentID, true);

            // The name is chosen the same way as in the cargo form, but address and phone go to
            // separate placeholders instead of one joined string.
            string an = agent.Name;
            if (agent.LongName != null && agent.LongName != string.Empty) an = agent.LongName;            

            emw.AddCell("CityTo", new TemplateCell(c.PlaceToName));
            emw.AddCell("AgentName", new TemplateCell(an));
            emw.AddCell("AgentAddress", new TemplateCell(agent.PhysicalAddress));
            emw.AddCell("AgentPhone", new TemplateCell(agent.Phone));
            // The consolidation number shown on the label is its internal ID.
            emw.AddCell("ConsolidationNumber", new TemplateCell(c.ID.ToString()));
            emw.AddCell("NumberOfSeats", new TemplateCell(c.NumberOfSeats.ToString()));

            byte[] bytes = emw.Parse();

            string docId = "Ярлык консолидации " + c.ID;

            Data.Documents d = new Data.Documents(articul, c.ID, scope, bytes, t.FileType, docId, t.Description);

            return d;
        }

        /// <summary>
        /// Create Consolidation TTN document
        /// </summary>
        /// <param name="objDict">Keyed collection of objects</param>
        /// <param name="scope">Document scope</param>
        /// <param name="articul">Document articul</param>
        /// <returns>Document</returns>
        private static Data.Documents CreateConsolidationTTN(Dictionary<string, object> objDict,
            Data.DocumentTemplatesScope scope, Data.DocumentTemplatesArticul articul)
        {
            Data.Consolidation c = objDict["Consolidation"] as Data.Consolidation;

            // The current time is read once so that every date field below agrees, even if the
            // call crosses midnight.
            DateTime dt = DateTime.Now;

            Data.DocumentTemplates t = DocumentTemplatesModel.GetByArticul(articul);
            ExcelWriterManager emw = new ExcelWriterManager(t.FileData);

            // The month name is taken in the genitive case, as used when a date is written out in
            // Russian.
            string mmTxt = RuDateAndMoneyConverter.MonthName(dt.Month, DaltaNia.Utils.TextCase.Genitive);

            emw.AddCell("Number", new TemplateCell(c.ID.ToString()));
            // The template has two placeholders each for day and year, so the same value is
            // written to both.
            emw.AddCell("DD", new TemplateCell(dt.Day.ToString()));
            emw.AddCell("DD2_", new TemplateCell(dt.Day.ToString()));
            emw.AddCell("MM", new TemplateCell(dt.Month.ToString()));
            emw.AddCell("MMDisplay", new TemplateCell(mmTxt));
            emw.AddCell("YY", new TemplateCell(dt.Year.ToString()));
            emw.AddCell("YY2_", new TemplateCell(dt.Year.ToString()));
            emw.AddCell("NumberOfSeats", new TemplateCell(c.NumberOfSeats.ToString()));
            // The seat count is also written out in words, in the genitive case.
            emw.AddCell("NumberOfSeatsDisplay", new TemplateCell(RuDateAndMoneyConverter.NumeralsToTxt(c.NumberOfSeats,
                                                                                                           DaltaNia.Utils.TextCase.Genitive, true, true)));
            // Convert.ToInt32 rounds a fractional weight to the nearest integer, with ties going
            // to the even number: 12.5 becomes 12 and 13.5 becomes 14. The same rounded figure
            // feeds all three numeric weight cells and both text cells.
            emw.AddCell("Weight", new TemplateCell(Convert.ToInt32(c.Weight).ToString()));
            emw.AddCell("Weight2", new TemplateCell(Convert.ToInt32(c.Weight).ToString()));
            emw.AddCell("Weight3", new TemplateCell(Convert.ToInt32(c.Weight).ToString()));
            // The weight is also written out in words, in the accusative case.
            emw.AddCell("WeightDisplay", new TemplateCell(
                RuDateAndMoneyConverter.NumeralsToTxt(Convert.ToInt32(c.Weight), DaltaNia.Utils.TextCase.Accusative, true, true)));
            emw.AddCell("WeightDisplay2", new TemplateCell(
                RuDateAndMoneyConverter.NumeralsToTxt(Convert.ToInt32(c.Weight), DaltaNia.Utils.TextCase.Accusative, true, true)));

            // The description always starts with the destination and then adds optional parts. For
            // example, place "P", seal "S" and a null description give "P. Номер пломбы: S. ".
            string desc = c.PlaceToName + ". ";

            if (c.SealNumber != null) desc += "Номер пломбы: " + c.SealNumber + ". ";

            if (c.Description != null) desc += c.Description;

            emw.AddCell("Description", new TemplateCell(desc));

            // Only the agent lookup is unconditional; the carrier and shipper lookups below run
            // only when their IDs are set.
            Data.Contragent agent = ContragentModel.GetById(c.AgentID, true);

            string ca = string.Empty;
            // As in the label methods, a null or empty long name falls back to the short name;
            // here the registered office address is used, not the physical one.
            if (!string.IsNullOrEmpty(agent.LongName)) ca += agent.LongName;
            else ca += agent.Name;
            ca += " " + agent.RegisteredOffice + " " + agent.Phone;
            emw.AddCell("Agent", new TemplateCell(ca));

            // A linked carrier is described from its contragent record; otherwise the
            // consolidation's free-text CarrierName is used as it stands.
            if (c.CarrierID != null)
            {
                Data.Contragent carrier = ContragentModel.GetById(c.CarrierID.Value, true);

                string ian = string.Empty;
                // This uses the same long-name fallback and the same "name office phone" layout as
                // the agent line.
                if (!string.IsNullOrEmpty(carrier.LongName)) ian += carrier.LongName;
                else ian += carrier.Name;
                ian += " " + carrier.RegisteredOffice + " " + carrier.Phone;

                emw.AddCell("Carrier", new TemplateCell(ian));
            }
            else emw.AddCell("Carrier", new TemplateCell(c.CarrierName));

            // Without a linked shipper, an empty value is still written to the "Shipper"
            // placeholder.
            if (c.ShipperID != null)
            {
                Data.Contragent shipper = ContragentModel.GetById(c.ShipperID.Value, true);

                string sn = string.Empty;

                if (!string.IsNullOrEmpty(shipper.LongName)) sn += shipper.LongName;
                else sn += shipper.Name;
                sn += " " + shipper.RegisteredOffice + " " + shipper.Phone;

                emw.AddCell("Shipper", new TemplateCell(sn));
            }
            else emw.AddCell("Shipper", new TemplateCell(string.Empty));

            byte[] bytes = emw.Parse();

            // The document title combines a fixed prefix with the consolidation ID, as in the
            // other consolidation documents.
            string docId = "ТТН консолидации " + c.ID;

            Data.Documents d = new Data.Documents(articul, c.ID, scope, bytes, t.FileType, docId, t.Description);

            return d;
        }
    }
}
