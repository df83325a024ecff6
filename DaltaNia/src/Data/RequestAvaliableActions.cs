/*
 * Names nine request actions valued 0 to 8; SetAgent comes last with value 8.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum RequestAvaliableActions
    {
        Create,
        AddBill,
        RemoveBill,
        Edit,
        SetTrace,
        RemoveTrace,
        AddComment,
        SetCourierTask,
        SetAgent,
    }
}
