#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// Names eight agent invoice actions, valued 0 to 7 in declared order, so reordering members
    /// changes their underlying values.
    /// </summary>
    public enum AgentInvoiceAvaliableActions
    {
        Create,
        Edit,
        SetTrace,
        RemoveTrace,
        AddComment,
        SetExecute,
        SetAcceptToExecution,
        CloseWithTrace,
    }
}
