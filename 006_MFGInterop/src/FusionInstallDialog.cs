/*
 * Dialog that closes with a false result when its embedded install control requests a close, and
 * unsubscribes from that request as it closes.
 */
namespace MFGInterop
{
    public sealed partial class FusionInstallDialog
    {
        public FusionInstallDialog()
        {
            InitializeComponent();
            InstallControl.CloseRequested += CloseDialog;
        }

        private void CloseDialog()
        {
            DialogResult = false;
            // unregister the right earliest.
            InstallControl.CloseRequested -= CloseDialog;
        }
    }
}
