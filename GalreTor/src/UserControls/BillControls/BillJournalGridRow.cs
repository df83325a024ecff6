using DaltaNia.Data;
using System;
using System.Windows.Media;

namespace GalreTor.UserControls.BillControls
{
    /// <summary>
    /// Запись обрабатываемых данных для DataGrid в форме работы с журналом ТН
    /// </summary>
    public class BillJournalGridRow
    {
		/// <summary>
		/// Copies the display values out of the bill once, so later changes to the bill do not show
		/// in the row. The bill must not be null, since every line reads from it.
		/// </summary>
		public BillJournalGridRow(DaltaNia.Data.Bill bill)
		{
			this.IsExpired = bill.IsExpired;
			this.ID = bill.ID;
			this.IDPub = bill.IDPub;
			this.BillStatus = bill.StatusName;
			// The grid binds this as text. ColorTranslator.ToHtml gives a colour name for named
			// colours (Red gives "Red") and a hex string for others (0x12AB34 gives "#12AB34").
			this.BillStatusColor = System.Drawing.ColorTranslator.ToHtml(bill.StatusColor);
			this.CreateDate = bill.CreateDate;
			this.AcceptToStoreDate = bill.AcceptToStoreDate;
			this.Client = bill.ClientName;
			this.Project = bill.ProjectName;
			this.From = bill.PlaceFromNameShort;
			this.To = bill.PlaceToNameShort;
			this.CargoType = bill.CargoTypeName;
			this.NumberOfSeats = bill.NumberOfSeats;
			this.Weight = bill.Weight;
			this.SetStatusDate = bill.SetStatusTime;
			this.COD = bill.CODSumm;
			this.PayType = bill.PayTypeName;
			this.ConsolidationAgentName = bill.ConsolidationAgentName;
			this.TransitPlace = bill.TransitPlaceName;
			this.RequestID = bill.RequestID;
			// Keeps the source entity for actions that need more than the copied values. It is a
			// field, not a property, so WPF bindings cannot reach it.
			this.Bill = bill;
        }

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Публичный ID
        /// </summary>
        public string IDPub { get; set; }

        /// <summary>
        /// Статус накладной
        /// </summary>
        public string BillStatus { get; set; }

        /// <summary>
        /// Цвет статуса накладной
        /// </summary>
        public string BillStatusColor { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Приемка ТН на склад
        /// </summary>
        public DateTime? AcceptToStoreDate { get; set; }

        /// <summary>
        /// Клиент
        /// </summary>
        public string Client { get; set; }

        /// <summary>
        /// Проект
        /// </summary>
        public string Project { get; set; }

        /// <summary>
        /// Откуда
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Куда
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// Тип груза
        /// </summary>
        public string CargoType { get; set; }

        /// <summary>
        /// Кол-во мест
        /// </summary>
        public int? NumberOfSeats { get; set; }

        /// <summary>
        /// Вес
        /// </summary>
        public Double? Weight { get; set; }

        /// <summary>
        /// Дата смены статуса
        /// </summary>
        public DateTime? SetStatusDate { get; set; }

        /// <summary>
        /// ЦЗ
        /// </summary>
        public Double? COD { get; set; }

        /// <summary>
        /// Вид оплаты
        /// </summary>
        public string PayType { get; set; }

        /// <summary>
        /// Генпартнер
        /// </summary>
        public string ConsolidationAgentName { get; set; }

        /// <summary>
        /// Транзитный пункт
        /// </summary>
        public string TransitPlace { get; set; }

        /// <summary>
        /// Заявка
        /// </summary>
        public int RequestID { get; set; }

        /// <summary>
        /// Просрочена ли накладная
        /// </summary>
        public bool IsExpired { get; set; }

        /// <summary>
        /// Оригинальный контекст данных по накладной
        /// </summary>
        public Bill Bill;
    }
}
