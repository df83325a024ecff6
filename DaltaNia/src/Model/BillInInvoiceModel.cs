using System;
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;

namespace DaltaNia.Model
{
    /// <summary>
    /// Содержит информацию о том, какие накладные находятся в конкретных платежах. Используется для печати платежки.
    /// </summary>
    public class BillInInvoiceModel
    {
        /// <summary>
        /// Получает информацию о том, какие накладные находятся в конкретном платеже
        /// </summary>
        /// <param name="invoiceID">ID счета</param>
        /// <returns>Список накладных, участвующих в платеже</returns>
        public static List<BillInInvoice> GetByInvoiceID(int invoiceID)
        {
            // убираем повторяющиеся записи с одинаковым ID

            List<int> ids = new List<int>();

            // The manager can return the same row more than once, for example when one record
            // joins to several rows.
            List<BillInInvoice> list = BillInInvoiceManager.GetByInvoiceID(invoiceID);

            List<BillInInvoice> list2 = new List<BillInInvoice>();

            foreach (BillInInvoice item in list)
            {
                // The first occurrence of each ID is kept and the manager's order is preserved;
                // later duplicates are dropped.
                if (!ids.Contains(item.ID))
                {
                    ids.Add(item.ID);
                    list2.Add(item);
                }

            }
            return list2;

        }


        /// <summary>
        /// Удаляет информацию о том, какие накладные находятся в конкретном платеже
        /// </summary>
        /// <param name="id">ID</param>
        public static void Del(int id)
        {
            BillInInvoiceManager.Del(id);
        }


    }
}
