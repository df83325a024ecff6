/*
 * Holds one extra service applied to a bill: the bill's ID, the service articul and its price. The
 * two string properties store nothing themselves. On every read they pass the current
 * ExServiceArticul to ExServiceBindingModel.
 */
using DaltaNia.Manager;
using DaltaNia.Model;
namespace DaltaNia.Data
{
    /// <summary>
    /// Доп. услуги которые повлияли на составления заявки
    /// </summary>
    public class BillExService
    {
        public int ID;

        public int BillID;

        public ExServiceArticul ExServiceArticul;

        public double Price;

        /// <summary>
        /// Recomputed on each read from ExServiceArticul, so assigning a new articul changes this
        /// text too.
        /// </summary>
        public string ExServiceArticulStr
        {
            get
            {
                return ExServiceBindingModel.GetExServiceArticulStr(ExServiceArticul);
            }
        }

        /// <summary>
        /// Same lookup as ExServiceArticulStr, but through the display method of
        /// ExServiceBindingModel.
        /// </summary>
        public string ExServiceArticulStrDisplay
        {
            get
            {
                return ExServiceBindingModel.GetExServiceArticulStrDisplay(ExServiceArticul);
            }
        }

        public BillExService(
int id,
int billId,
ExServiceArticul exServiceArticul,
double price
)
        {
            this.ID = id;
            this.BillID = billId;
            this.ExServiceArticul = exServiceArticul;
            this.Price = price;
        }

    }
}
