/*
 * Names the kinds of record that a status can belong to.
 */
namespace DaltaNia.Data
{
    public enum StatusScope
    {
        Request,
        Bill,
        Consolidation,
        Invoice,
        /// <summary>
        /// Values are implicit, 0 to 4, so reordering changes each member's number.
        /// </summary>
        AgentInvoice
    }
}
