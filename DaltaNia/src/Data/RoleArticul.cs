#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// User roles. The summaries give each role's meaning. Members are numbered from zero in
    /// declaration order, so inserting or reordering shifts every later value.
    /// </summary>
    public enum RoleArticul
    {
        /// <summary>
        /// Агент
        /// </summary>
        Agent,
        /// <summary>
        /// Менеджер
        /// </summary>
        Manager,
        /// <summary>
        /// Кладовщик
        /// </summary>
        Storekeeper,
        /// <summary>
        /// Бухгалтерия
        /// </summary>
        Finance,
        /// <summary>
        /// Клиент
        /// </summary>
        Client,
        /// <summary>
        /// Администратор
        /// </summary>
        Administrator,
        /// <summary>
        /// Офис-менеджер
        /// </summary>
        OfficeManager,
        /// <summary>
        /// Контролер накладных
        /// </summary>
        BillController,
        /// <summary>
        /// Менеджер по расчетам
        /// </summary>
        BillingManager,
        /// <summary>
        /// Менеджер по работе с клиентами
        /// </summary>
        ClientManager,
        /// <summary>
        /// Оператор
        /// </summary>
        Operator,
    }
}
