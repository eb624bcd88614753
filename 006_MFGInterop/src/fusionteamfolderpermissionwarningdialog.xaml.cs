/*
 * Hosts the permission warning control in a window and fills the control's message with the file
 * name. The window closes itself when the control's cancel button raises CloseRequested.
 */
namespace MFGInterop
{
    /// <summary>
    /// Interaction logic for FusionTeamFolderPermissionWarningDialog.xaml
    /// </summary>
    public sealed partial class FusionTeamFolderPermissionWarningDialog : System.Windows.Window
    {
        public FusionTeamFolderPermissionWarningDialog(string filename)
        {
            InitializeComponent();
            // The resource string is a format pattern, and filename fills its placeholder.
            FTFolderPermissionWarningControl.FTFolderPermission.Text = string.Format(Properties.Resources.FusionTeamFolderNotAccessible, filename);
            FTFolderPermissionWarningControl.CloseRequested += CloseDialog;
        }

        private void CloseDialog()
        {
            // For a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return false. Unsubscribing afterwards stops the control from keeping a
            // reference to this dialog.
            this.DialogResult = false;
            FTFolderPermissionWarningControl.CloseRequested -= CloseDialog;
        }
    }
}
