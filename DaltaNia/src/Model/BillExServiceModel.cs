using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Manager;


namespace DaltaNia.Model
{
    /// <summary>
    /// Модуль для добавления выбранной дополнительной услуги к текущей накладной
    /// </summary>
    public class BillExServiceModel
    {
        /// <summary>
        /// Добавляет новую выбранную услугу к накладной и записывает обновление в историю
        /// </summary>
        /// <param name="bObj">Объект накладной</param>
        /// <param name="exServiceArticul">Идентификатор доп. услуги</param>
        /// <param name="updateUserId">ID автора действия</param>
        /// <param name="price">Стоимость доп. услуги</param>
        public static void Add(Bill bObj, ExServiceArticul exServiceArticul, int updateUserId, double price)
        {
            // Stored first; history is written only if the insert does not throw.
            BillExServiceManager.Add(bObj.ID, exServiceArticul, price);

            // The display name is used only for the history text.
            string exServiceName = ExServiceBindingModel.GetExServiceArticulStrDisplay(exServiceArticul);
            
            
            // Filed under the bill, with its public ID as the reference, so the entry appears in
            // the bill's history.
            HistoryManager.Add(bObj.ID, HistoryScope.Bill, "Добавлена дополнительная услуга " + exServiceName, updateUserId, bObj.IDPub, true);
        }

        /// <summary>
        /// Удаляет выбранную услугу и записывает обновление в историю
        /// </summary>
        /// <param name="bObj">Объект накладной</param>
        /// <param name="dObj">Объект доп. услуги</param>
        /// <param name="updateUserId">ID автора действия</param>
        public static void Del(Bill bObj, BillExService dObj, int updateUserId)
        {
            // The name is taken before the delete, while the service object is still in hand, so
            // the history entry can name it.
            string exServiceName = ExServiceBindingModel.GetExServiceArticulStrDisplay(dObj.ExServiceArticul);

            BillExServiceManager.Del(dObj.ID);
            HistoryManager.Add(bObj.ID, HistoryScope.Bill, "Удалена дополнительная услуга " + exServiceName, updateUserId, bObj.IDPub, true);
        }


        /// <summary>
        /// Возвращает коллекцию доп. услуг к накладной, заданной ID
        /// </summary>
        /// <param name="billId">ID накладной</param>
        /// <returns>Коллекция доп. услуг к накладной</returns>
        public static List<BillExService> GetByBillID(int billId)
        {
            return BillExServiceManager.GetByBillID(billId);
        }

        /// <summary>
        /// Возвращает объект Доп. услуг по ID
        /// </summary>
        /// <param name="id">ID</param>
        public static BillExService GetByID(int id)
        {
            return BillExServiceManager.GetByID(id);
        }

        /// <summary>
        /// Получить выбранную доп услугу по ID накладной и ID доп услуги
        /// </summary>
        /// <param name="billID">ID накладной</param>
        /// <param name="exServiceArticul">ID дополнительной услуги</param>
        /// <returns>Объект доп услуги</returns>
        public static BillExService GetByBilIDAndExServiceArticul(int billID, ExServiceArticul exServiceArticul)
        {
            return BillExServiceManager.GetByBilIDAndExServiceArticul(billID, exServiceArticul);
        }

    }
}
