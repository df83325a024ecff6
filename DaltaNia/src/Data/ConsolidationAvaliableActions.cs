/*
 * Names seven consolidation actions, valued 0 to 6 in declared order.
 */
#pragma warning disable 1591

namespace DaltaNia.Data
{
    public enum ConsolidationAvaliableActions
    {
        Create,
        Edit,
        SelectRoute,
        SetTransit,
        AcceptToStore,
        SetTrace,
        RemoveTrace,
    }
}
