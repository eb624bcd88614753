/*
 * Shows a folder-permission warning pane. Its link opens a help article in the browser, and its
 * cancel button raises CloseRequested for the hosting window to handle.
 */
namespace MFGInterop
{
    /// <summary>
    /// Interaction logic for FusionTeamFolderPermissionWarningControl.xaml
    /// </summary>
    public partial class FusionTeamFolderPermissionWarningControl : EnhancedUserControl
    {
        /// <summary>
        /// Raised only by the cancel button; if nothing subscribes, the click does nothing.
        /// </summary>
        public event System.Action CloseRequested;

        public FusionTeamFolderPermissionWarningControl() : base()
        {
            InitializeComponent();
        }

        private void CmdLink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IPC.Fusion.OpenBrowser("https://support.example/articles/Fusion-Folder-Permissions-Preview-Roles-and-Permissions.html");
        }

        private void CmdCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CloseRequested?.Invoke();
        }
    }
}
