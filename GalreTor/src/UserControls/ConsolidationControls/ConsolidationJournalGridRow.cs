using DaltaNia.Data;
using System;
using System.Windows.Media;

namespace GalreTor.UserControls.ConsolidationControls
{
    /// <summary>
    /// обёртка консолидации для строки журнала
    /// </summary>
    public class ConsolidationJournalGridRow
    {
        /// <summary>
        /// id строки в БД
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// цвет статуса для закраса полосочки
        /// </summary>
        public string StatusColor { get; set; }

        /// <summary>
        /// название/номер накладной
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// агент
        /// </summary>
        public string Agent { get; set; }

        /// <summary>
        /// пункт отправления
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// пункт назначения
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// номер пломбы
        /// </summary>
        public string SealNumber { get; set; }

        /// <summary>
        /// дата создания
        /// </summary>
        public DateTime CreateDate { get; set; }


        /// <summary>
        /// дата создания без времени для быстрого поиска
        /// </summary>
        public DateTime CreateDateShort
        {
            get
            {
                // Midnight of the same calendar day, with the Kind left unspecified, so rows can
                // be grouped or matched by date with a plain equality check. For example, 14:37 on
                // the 5th becomes 00:00 on the 5th, and every row from that day compares equal.
                return new DateTime(CreateDate.Year, CreateDate.Month, CreateDate.Day, 0, 0, 0);
            }
        }

        /// <summary>
        /// кладовщик
        /// </summary>
        public string Storekeeper { get; set; }

        /// <summary>
        /// масса
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// статус
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// кол-во мест
        /// </summary>
        public int NumberOfSeats { get; set; }

        /// <summary>
        /// название перевозчика
        /// </summary>
        public string CarrierName { get; set; }

        /// <summary>
        /// номер накладной перевозчика
        /// </summary>
        public string CarrierBillID { get; set; }

        /// <summary>
        /// флажок просроченности
        /// </summary>
        public bool IsExpired { get; set; }

        /// <summary>
        /// дата транзита
        /// </summary>
        public DateTime? TransitDateTime { get; set; }

        /// <summary>
        /// ссылка на исходную консолидацию
        /// </summary>
        public Consolidation Consolidation { get; set; }


        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="cObj"></param>
        public ConsolidationJournalGridRow(Consolidation cObj)
        {
            // Every field is copied once, when the row is built. Later changes to cObj are not
            // reflected, except through the Consolidation reference kept at the end. A null cObj
            // throws on the first access.
            ID                  = cObj.ID;
            // The colour is stored as an HTML string so the grid can bind it to a brush for the
            // status strip. ToHtml gives "#RRGGBB" for most colours but a name for known and
            // system colours, so the binding has to accept both forms.
            StatusColor         = System.Drawing.ColorTranslator.ToHtml(cObj.StatusColor);
            Name                = cObj.Name;
            Agent               = cObj.AgentName;
            From                = cObj.PlaceFromName;
            To                  = cObj.PlaceToName;
            SealNumber          = cObj.SealNumber;
            // Storekeeper is never set here and stays null.
            CreateDate          = cObj.CreateDate;
            Weight              = cObj.Weight;
            Status              = cObj.StatusName;
            NumberOfSeats       = cObj.NumberOfSeats;
            CarrierName         = cObj.CarrierName;
            CarrierBillID       = cObj.CarrierBillID;
            IsExpired           = cObj.IsExpired;
            // The value stays nullable when there is no transit date, so the grid shows an empty
            // cell.
            TransitDateTime     = cObj.TransitDateTime;
            Consolidation       = cObj;
        }
    }
}
