using System.Collections.Generic;
using System.IO;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>Documents filled from the templates in DocumentTemplates, read back with DocumentFormat.OpenXml.</summary>
    public class DocumentsTests
    {
        /// <summary>Text of every cell of the first sheet, by reference ("B2").</summary>
        internal static Dictionary<string, string> Cells(byte[] xlsx)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                WorkbookPart wb = doc.WorkbookPart;
                WorksheetPart ws = (WorksheetPart)wb.GetPartById(wb.Workbook.Sheets.Elements<Sheet>().First().Id);
                foreach (Cell c in ws.Worksheet.Descendants<Cell>())
                {
                    ret[c.CellReference.Value] = c.InlineString != null ? c.InlineString.InnerText : c.CellValue != null ? c.CellValue.Text : "";
                }
            }
            return ret;
        }

        private static Dictionary<string, string> Create(object data, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
        {
            Documents doc = DocumentsModel.CreateDocument(data, scope, articul);
            Assert.Equal(DocumentTemplatesFileType.Excel, doc.FileType);
            return Cells(doc.FileData);
        }

        [Fact]
        public void CatalogListsCountryRegionAndCityWithTheirIds()
        {
            string country = PlacesTests.Unique("Страна");
            CountryManager.Add(country, 1, true, 1);
            int countryId = CountryManager.GetByName(country, false).ID;
            int regionId = RegionManager.Add(countryId, PlacesTests.Unique("Область"), 1, 1);
            string city = PlacesTests.Unique("Город");
            CityManager.Add(regionId, city, 1, false, 1);

            Dictionary<string, string> cells = Create(null, DocumentTemplatesScope.Other, DocumentTemplatesArticul.CountryRegionCityCatalog);
            string row = cells.Single(p => p.Value == city).Key.Substring(1);
            Assert.Equal(country, cells["A" + row]);
            Assert.Equal(CityManager.GetByName(regionId, city, false).ID.ToString(), cells["D" + row]);
            Assert.Equal(regionId.ToString(), cells["D" + (int.Parse(row) - 1)]);
        }

        [Fact]
        public void CalculatorReportWritesOnlyFilledLines()
        {
            Dictionary<string, Dictionary<string, string>> table = new Dictionary<string, Dictionary<string, string>>();
            foreach (string tariff in new[] { "1500", "", "700" })
            {
                table.Add("row" + table.Count, new Dictionary<string, string> { { "LabelTariff", tariff }, { "DDLServiceText", "Экспресс " + tariff },
                    { "DDLRegionFromText", "Москва" }, { "DDLRegionToText", "Тула" }, { "DDLCargoTypeText", "Документы" }, { "TextBoxWeight", "2" }, { "LabelDeliveryTime", "1" } });
            }
            Dictionary<string, object> data = new Dictionary<string, object> { { "TableDict", table }, { "ContragentName", null },
                { "CountryFromName", "Россия" }, { "CountryToName", "Россия" }, { "DeclaredValue", 0 }, { "TotalTariff", 2200 } };

            Dictionary<string, string> cells = Create(data, DocumentTemplatesScope.Other, DocumentTemplatesArticul.CalculatorReport);
            Assert.Equal("Не указан", cells["B2"]);
            Assert.Equal("Экспресс 1500", cells["B9"]);
            Assert.Equal("2", cells["A10"]);
            Assert.Equal("700", cells["G10"]);
            Assert.False(cells.ContainsKey("A11"));
        }
    }
}
