using System.Windows;

namespace MFGInterop
{
    /// <summary>
    /// Interaction logic for FusionInstallControl.xaml
    /// </summary>
    public partial class FusionInstallControl : EnhancedUserControl
    {
        public event System.Action CloseRequested;
        public FusionInstallControl() : base()
        {
            InitializeComponent();
        }

        private void CmdLink_Click(object sender, RoutedEventArgs e)
        {
            // The host closes this pane first. Show does not block, so Ready is read when
            // the install window closes, after the user finishes with it.
            this.CloseRequested?.Invoke();

            var fusionInstallWindow = new FusionInstallWindow();
            fusionInstallWindow.Closed += (s, args) =>
            {
                if (fusionInstallWindow.Ready)
                {
                    ADPUtil.CreateWaypoint(ADPUtil.ADPWaypointName.WMFGIFusionInstall);
                }
            };
            fusionInstallWindow.Show();
        }

        void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
           this.CloseRequested?.Invoke();
        }
    }
}
