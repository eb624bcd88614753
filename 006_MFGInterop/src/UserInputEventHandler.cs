namespace MFGInterop
{
    /// <summary>
    /// Handler of the host's user-input events that the add-in keeps while it is loaded; the
    /// events it reacts to are handled in InventorEventHandler.
    /// </summary>
    internal sealed class UserInputEventHandler
    {
    }
}
