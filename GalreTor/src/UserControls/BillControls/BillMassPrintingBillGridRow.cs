using DaltaNia.Data;
using System;

namespace GalreTor.UserControls.BillControls
{
    /// <summary>
    /// Запись обрабатываемых данных для DataGrid в форме массовой печати ТН
    /// </summary>
    public class BillMassPrintingBillGridRow
    {
        /// <summary>
        /// Общий
        /// </summary>
        public BillMassPrintingBillGridRow(
            int id, string idPub, DateTime createDate,
            string billStatus, string billStatusColor, string placeToName, string address, string contactName,
            string cargoType, Nullable<double> weight,
            Bill bill)
        {
            // The grid columns in BillMassPrinting.xaml bind to these property names by string, so
            // a rename breaks the binding without a compile error.
            this.PlaceToName = placeToName;
            this.Address = address;
            this.ContactName = contactName;
            this.CargoType = cargoType;
            this.Weight = weight;

            // ID is the key kept in DeletedRows. IDPub is the number shown to staff and written to
            // the journal.
            this.ID = id;
            this.IDPub = idPub;
            this.CreateDate = createDate;
            this.BillStatus = billStatus;
            // Expected as a ColorTranslator.ToHtml string, as built in
            // GetDataGridBillsBindCollection.
            this.BillStatusColor = billStatusColor;
            // Print_InProgress passes this entity to DocumentsModel.CreateDocument. It is a field,
            // so the grid cannot bind to it.
            this.Bill = bill;
        }

        /// <summary>
        /// Оригинальный контекст данных по накладной
        /// </summary>
        public Bill Bill;

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Публичный ID
        /// </summary>
        public string IDPub { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Статус накладной
        /// </summary>
        public string BillStatus { get; set; }

        /// <summary>
        /// Цвет статуса накладной
        /// </summary>
        public string BillStatusColor { get; set; }

        /// <summary>
        /// Город получателя
        /// </summary>
        public string PlaceToName { get; set; }

        /// <summary>
        /// Адрес
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Контактное лицо
        /// </summary>
        public string ContactName { get; set; }

        /// <summary>
        /// Тип груза
        /// </summary>
        public string CargoType { get; set; }

        /// <summary>
        /// Вес
        /// </summary>
        public Nullable<double> Weight { get; set; }
    }
}
