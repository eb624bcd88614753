namespace JalbeMex.UIModel.Browser
{
    /// <summary>
    /// The tree panel's objects that IInvBrowserEvents hands to its callbacks.
    /// </summary>
    internal class InvBrowserRoot { }

    internal class InvBrowserEntry { }

    internal enum BrowserPartEnum { }

    internal class InvBrowserExtendedTooltip { }
}
