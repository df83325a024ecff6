/*
 * Eight document template scopes numbered 0 to 7, with Other last at 7.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum DocumentTemplatesScope
    {
        Request,
        Bill,
        CourierTask,
        Consolidation,
        Report,
        Invoice,
        AgentInvoice,
        Other,
    }
}
