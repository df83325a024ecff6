namespace DaltaNia.Data
{
    /// <summary>
    /// Mirrors StatusScope member for member; keep the two in the same order.
    /// </summary>
    public enum TraceScope
    {
        Request, 
        Bill, 
        Consolidation, 
        Invoice, 
        AgentInvoice
    }
}
