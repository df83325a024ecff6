#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// Keys for settings values. Each member's meaning is set by its own summary. Members are
    /// numbered from zero in order, so Undefined follows every real key.
    /// </summary>
    public enum ConstantsArticul
    {
        /// <summary>
        /// Режим расчета объемного веса: true - числитель, false - знаменатель
        /// </summary>
        VolumeWeightDenominator,
        /// <summary>
        /// Значение объявленной ценности товара, если пользователь не ведет учет.
        /// </summary>
        DefaultDeclaredValue,
        /// <summary>
        /// Максимально допустимое время указания статуса "Задержка доставки". Можно задавать со знаком + или -, чтобы обозначить, до или после запланированной доставки. Пример: (DT.DepartureTime - HH2:mm)
        /// </summary>
        MaxBillDeliveryDelayStatusTime,
        /// <summary>
        /// Максимально допустимое время установки забора. Можно задавать со знаком + или -, чтобы обозначить, до или после времени доставки. Пример: (DT.DepartureTime - HH2:mm)
        /// </summary>
        MaxRequestFenceTime,
        /// <summary>
        /// Артикулы скрываемых полей в счетах (разделитель запятая)
        /// </summary>
        InvoiceHiddenColumns,
        /// <summary>
        /// ID отправителя документа, кроме накладной. Например, ID компании.
        /// </summary>
        ContragentPlaceFromID,
        /// <summary>
        /// Тип договора
        /// </summary>
        ContragentPlaceFromScope,
        /// <summary>
        /// Печать накладных в двух экземплярах
        /// </summary>
        ContragentPrintDoubleBill,
        /// <summary>
        /// Печать наклеек для упаковки
        /// </summary>
        ContragentPrintBillLabel,
        /// <summary>
        /// Срок доставки, устанавливаемый при принятии заявки на доставку по умолчанию
        /// </summary>
        DefaultDeliveryTimesServiceID,
        /// <summary>
        /// ID курьера, до которого завершается доставка принудительно
        /// </summary>
        CourierIDToBillDeliveryCompleteForce,
        /// <summary>
        /// Region identifier setting, kept next to MoscowOblID.
        /// </summary>
        MoscowRegionID,
        /// <summary>
        /// Oblast identifier setting, kept next to MoscowRegionID.
        /// </summary>
        MoscowOblID,
        /// <summary>
        /// ID страны по умолчанию
        /// </summary>
        /// <remarks>
        /// В комплексной отчетности появляется возможность указания страны, по которой рассчитываются остатки документов.
        /// </remarks>
        DefaultCountryID,
        /// <summary>
        /// ID города местной зоны: адреса заявок из этого города сверяются со справочником улиц
        /// </summary>
        CommonLocalZone,
        /// <summary>
        /// Last member, after every real key. New keys go above it so no existing value shifts.
        /// </summary>
        Undefined,
    }
}
