#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// Extra services that can be added. Each summary gives the service's meaning. Members are
    /// numbered from zero in declaration order, so new services go at the end.
    /// </summary>
    public enum ExServiceArticul
    {
        /// <summary>
        /// Паллета
        /// </summary>
        Pallet,
        /// <summary>
        /// Сортировка
        /// </summary>
        Sort,
        /// <summary>
        /// Упаковка
        /// </summary>
        Pack,
        /// <summary>
        /// Возврат
        /// </summary>
        ReturnDocuments,
        /// <summary>
        /// Порожний рейс
        /// </summary>
        EmptyTravel,
        /// <summary>
        /// Наложенный платеж
        /// </summary>
        COD,
        /// <summary>
        /// Страхование
        /// </summary>
        Insurance,
        /// <summary>
        /// Вынос без упаковки
        /// </summary>
        TakeOutOfPack,
    }
}
