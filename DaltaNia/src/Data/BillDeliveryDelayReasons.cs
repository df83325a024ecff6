#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// Reasons that can be given for a delayed bill delivery. Members are numbered from zero in
    /// declaration order, so new reasons belong at the end to keep existing values unchanged.
    /// </summary>
    public enum BillDeliveryDelayReasons
    {
        DeliveryDelayByAgreement,
        DeliveryDelayReciverIsAbsent,
        DeliveryDelayReciverMoved,
        DeliveryDelayReciverTakeCargoItself,
        DeliveryDelayFarDistinct,
        DeliveryDelayOfficeOrApartsClosed,
        DeliveryDelayWeatherReasons,
        DeliveryDelayIncorrectCompanyName,
        DeliveryDelayPhoneNonResponsed,
    }
}
