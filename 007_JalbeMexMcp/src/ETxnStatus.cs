namespace JalbeMex.Mcp
{
    /// <summary>
    ///  TxnStatus
    /// </summary>
    public enum ETxnStatus
    {
        /// <summary>
        /// Both zero and one count as success, and only FAILED is negative.
        /// </summary>
        SUCCEEDED = 0, 
        SUCCEEDED_0 = 1,        /* everything went according to plan */
        FAILED = -1, /* operation have failed                             */
    }
}
