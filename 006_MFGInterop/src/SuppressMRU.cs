using System;

namespace MFGInterop
{
    /// <summary>
    /// Declare this in using() at the start of RequestManager.Execute
    /// Useful to make changes to VDF without putting things in the MRU
    /// </summary>
    public sealed class SuppressMRU : IDisposable
    {
        private readonly bool _wasEnabled;
        /// <summary>
        /// Saves the current MRU state so Dispose puts back that state instead of always turning
        /// MRU on.
        /// </summary>
        public SuppressMRU()
        {
            _wasEnabled = MFGInteropAddInServer.Instance.InventorApplication.MRUEnabled;
            MFGInteropAddInServer.Instance.InventorApplication.MRUEnabled = false;
        }
        public void Dispose()
        {
            MFGInteropAddInServer.Instance.InventorApplication.MRUEnabled = _wasEnabled;
        }
    }
}
