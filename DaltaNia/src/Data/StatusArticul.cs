namespace DaltaNia.Data
{
    /// <summary>
    /// Status articuls as stored in the status table and passed to StatusModel.GetByArticul; the
    /// same lower-case strings appear as literals elsewhere ("delivery", "execute", "close").
    /// </summary>
    public static class StatusArticul
    {
        /// <summary>Bill: handed to a courier for delivery.</summary>
        public const string delivery = "delivery";
        /// <summary>Bill: delivered.</summary>
        public const string deliverycomplete = "deliverycomplete";
        /// <summary>Request: being executed.</summary>
        public const string execute = "execute";
        /// <summary>Request: closed.</summary>
        public const string close = "close";
    }
}
