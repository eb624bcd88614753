using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Inventor;
using MFGInterop.Properties;

namespace MFGInterop;

/// <summary>
/// The add-in's side panel: one dockable window of the host, under the add-in's client id, that
/// shows one pane at a time. A pane shown in place of another, or hidden with the panel, is
/// deactivated.
/// </summary>
public sealed class SidePanel
{
    public static SidePanel Instance { get; } = new SidePanel();

    private DockableWindow _window;
    // The WPF host of the panes and the deactivation of the pane shown; kept free of WPF types,
    // so the panel can be hidden where WPF is missing.
    private Control _paneHost;
    private Action _deactivatePane;

    public EnhancedUserControl FusionInstallStartedMsgPane =>
        new MessagePane(Resources.FusionInstallStartedTitle, Resources.FusionInstallStartedMsg);

    public EnhancedUserControl FusionInstallErrorMsgPane =>
        new MessagePane(Resources.FusionInstallErrorTitle, Resources.FusionInstallErrorMsg);

    public void CreateSidePanel()
    {
        _window ??= MFGInteropAddInServer.Instance.InventorApplication.UserInterfaceManager.DockableWindows
            .Add(MFGInteropAddInServer.ADD_IN_CLSID_STRING, "MFGInteropSidePanel", Resources.FusionInterop);
    }

    public void ShowSidePanel(EnhancedUserControl pane)
    {
        CreateSidePanel();
        _deactivatePane?.Invoke();
        if (_paneHost == null)
        {
            _paneHost = new ElementHost { Dock = DockStyle.Fill };
            _window.AddChild(_paneHost.Handle.ToInt32());
        }
        ((ElementHost)_paneHost).Child = pane;
        _deactivatePane = pane.Deactivate;
        _window.Visible = true;
    }

    public void HidePanel()
    {
        _deactivatePane?.Invoke();
        _deactivatePane = null;
        if (_window != null)
        {
            _window.Visible = false;
        }
    }

    /// <summary>Removes the panel from the host when the add-in is unloaded.</summary>
    public void DeleteSidePanel()
    {
        HidePanel();
        _window?.Delete();
        _window = null;
        _paneHost?.Dispose();
        _paneHost = null;
    }
}
