/*
 * Lists seven comment scopes; Undefined is last with value 6, so default(CommentsScope) is
 * Request, not Undefined.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum CommentsScope
    {
        Request,
        Bill,
        Consolidation,
        CourierTask,
        Invoice,
        AgentInvoice,
        Undefined,
    }
}
