#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// Names twelve bill actions with implicit values 0 to 11 in declaration order, so inserting a
    /// member shifts every later value.
    /// </summary>
    public enum BillAvaliableActions
    {
        Create,
        Edit,
        SetTrace,
        RemoveTrace,
        AddComment,
        AddInConsolidation,
        RemoveFromConsolidation,
        AcceptToStore,
        SetCourierTask,
        SetDeliveryDelay,
        EditPrice,
        SetDeliveryCompleteForce,
    }
}
