/*
 * Shows a progress pane with a localized caption and cancel button. Cancel clicks are forwarded to
 * whatever IProgressCallbacks object the caller assigns.
 */
using System.Windows;
using MFGInterop;

namespace MFGInterop
{
    /// <summary>
    /// Interaction logic for ProgressWPFControl.xaml
    /// </summary>
    public sealed partial class ProgressWPFControl : EnhancedUserControl
    {
        /// <summary>
        /// Assigned by the owner after construction. While it is null, cancel clicks are ignored.
        /// </summary>
        public IProgressCallbacks CallBacks{set; get;}
        public ProgressWPFControl() : base()
        {
            InitializeComponent();

            this.lblInfo.Text = MFGInterop.Properties.Resources.FusionInterop;
            this.cmdCancel.Content = MFGInterop.Properties.Resources.CancelButton;
        }


        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CallBacks?.OnEventCancel();
        }
    }
}
