namespace EllaTro.Classes
{
    /// <summary>
    /// Print Job durumu
    /// </summary>
    public enum LocalPrintJobStatus
    {
        /// <summary>
        /// Values are explicit; renumbering changes the integer each status stands for.
        /// </summary>
        Pending = 0,
        Processing = 1,
        Completed = 2,
        Failed = 3
    }
}
