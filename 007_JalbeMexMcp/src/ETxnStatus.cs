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

        // Other names the tools give: zero and up commit the transaction, negative ones undo it.
        kEndedSuccessfully = 2,
        Ok = 3,
        Success = 4,
        Commit = 5,
        kAborted = -2,
        Cancel = -3,
        Abort = -4,
        Error = -5,
        Rollback = -6,
        kFailedToRollback = -7,
    }
}
