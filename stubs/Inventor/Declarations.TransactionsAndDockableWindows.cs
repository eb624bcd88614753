// Stand-in for the CAD host's API: the members that part 002 (the block-based rule editor) calls,
// directly or through the rules engine's stand-ins (stubs/iLogic, stubs/Autodesk.iLogic.*).
namespace Inventor
{
    public partial interface Application
    {
        TransactionManager TransactionManager { get; }
    }

    public partial interface TransactionManager
    {
        Transaction StartTransaction(_Document Document, string DisplayName);
    }

    public partial interface Transaction
    {
        int Id { get; }
        void Abort();
        void End();
    }

    public partial interface UserInterfaceManager
    {
        DockableWindows DockableWindows { get; }
    }

    public partial interface DockableWindows
    {
        DockableWindow Add(string ClientId, string InternalName, string Title);
    }

    public partial interface DockableWindow
    {
        string Title { get; set; }
        bool Visible { get; set; }
        void Delete();
    }

    public delegate void ApplicationEventsSink_OnQuitApplicationEventHandler(EventTimingEnum BeforeOrAfter, NameValueMap Context,
        out HandlingCodeEnum HandlingCode);

    public partial interface ApplicationEventsSink_Event
    {
        event ApplicationEventsSink_OnQuitApplicationEventHandler OnQuitApplication;
    }

    /// <summary>
    /// The host's enum has further restrictions. Only kNoRestriction is declared here.
    /// </summary>
    public enum PromptMessageRestrictionsEnum
    {
        kNoRestriction,
    }
}
