#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// Partner roles. All stands for every type and is not a type of its own. Members are numbered
    /// from zero in order.
    /// </summary>
    public enum ContragentType
    {
        /// <summary>
        /// Заказчик
        /// </summary>
        Client,
        /// <summary>
        /// Агент
        /// </summary>
        Agent,
        /// <summary>
        /// Перевозчик
        /// </summary>
        Carrier,
        /// <summary>
        /// Грузоотправитель(юр.лицо не заказчик)
        /// </summary>
        Shipper,
        /// <summary>
        /// Все типы
        /// </summary>
        All,
    }
}
