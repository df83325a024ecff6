/*
 * Eight invoice actions, in the same names and order as AgentInvoiceAvaliableActions, valued 0 to
 * 7.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum InvoiceAvaliableActions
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
