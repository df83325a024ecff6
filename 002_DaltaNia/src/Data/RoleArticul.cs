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
    }
}
