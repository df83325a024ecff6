/*
 * Seven history scopes with the same names and values as CommentsScope; Undefined is 6.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum HistoryScope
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
