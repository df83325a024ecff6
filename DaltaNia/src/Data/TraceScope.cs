namespace DaltaNia.Data
{
    /// <summary>
    /// Mirrors StatusScope member for member; keep the two in the same order. HIDDEN_TRACES, last,
    /// has no status scope: its traces are offered on acceptance to store.
    /// </summary>
    public enum TraceScope
    {
        Request, 
        Bill, 
        Consolidation, 
        Invoice, 
        AgentInvoice,
        HIDDEN_TRACES
    }
}
