/*
 * Code-behind for the welcome side panel, plus a converter that enables cloud items the user can
 * write to. The constructor takes title, image, body document and help link from a
 * ResourceCoordinator built for the workspace, copying the body blocks from a separately loaded
 * FlowDocument. Continue stores the "don't show again" choice and moves on to the selection pane
 * or the sign-in panel depending on Login(). Hyperlinks are localized by swapping the /ENU/
 * segment for the Inventor language code.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Navigation;
using MFGInterop.Properties;
using Color = System.Windows.Media.Color;

namespace MFGInterop
{
    /// <summary>
    /// One-way converter: true only for a FolderItem or ProjectItem whose HasWritePermission is
    /// true; ConvertBack always yields null.
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    internal sealed class CloudItemBoolConverter : IValueConverter
    {
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBack(parameter, culture);
        }
        private static object ConvertBack(object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
#pragma warning disable CS0183 // The given expression is always of the provided ('...') type
            var fItem = value as FolderItem;
            // Any other value, null included, converts to false.
            return fItem is { HasWritePermission: true} || value is ProjectItem { HasWritePermission: true };
#pragma warning restore CS0183 // The given expression is always of the provided ('...') type
        }
    }

    /// <summary>
    /// Interaction logic for WelcomePane.xaml
    /// </summary>
    public sealed partial class WelcomePane
    {
        private readonly FusionWorkspace _fusionWorkspace;

        /// <summary>
        /// The parameterless form uses eUndefined, so the coordinator picks its resources for that
        /// workspace.
        /// </summary>
        public WelcomePane() : this(FusionWorkspace.eUndefined)
        {
        }
        public WelcomePane(FusionWorkspace fusionWorkspace)
        {
            _fusionWorkspace = fusionWorkspace;
            InitializeComponent();

            var coord = new ResourceCoordinator(fusionWorkspace);

            TitleText.Text = coord.WelcomePaneTitle;
            WelcomeImage.Source = coord.WelcomePaneImage; 
            // The panel body resource name embeds the coordinator's string form; if the load does
            // not produce a FlowDocument, content is null and the body stays empty after the Clear
            // below.
            var content = Application.LoadComponent(new Uri($"/MFGInterop;component/Resources/Panels/INV_PanelBody_{coord}.xaml", UriKind.Relative)) as FlowDocument;
            WelcomePaneContent.Document.Blocks.Clear();
            if (content != null)
            {
                // Blocks are copied to an array first so the loop walks a fixed list rather than
                // the live collection of the source document while the blocks are added to the
                // pane.
                var blocksArray = new Block[content.Blocks.Count];
                content.Blocks.CopyTo(blocksArray, 0);
                foreach (var block in blocksArray)
                    WelcomePaneContent.Document.Blocks.Add(block);
            }
            lblHelpLink.Inlines.Add(coord.WelcomePaneHelpLink);

            DoNotShowText.Text = MFGInterop.Properties.Resources.WelcomeDontShowAgain;
            cmdContinue.Content = MFGInterop.Properties.Resources.ContinueButton;
            cmdCancel.Content = MFGInterop.Properties.Resources.CancelButton;
        }

        private void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
            SidePanel.Instance.HidePanel();
        }

        private void CmdContinue_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox counts as unchecked.
            if (chkDoNotShow.IsChecked.GetValueOrDefault())
                MFGInteropAddInServer.Instance.DisableWelcomePane(_fusionWorkspace);
            // The pane shown next depends on Login(): the selection pane for this workspace if it
            // returns true, otherwise the sign-in panel.
            SidePanel.Instance.ShowSidePanel(MFGInteropAddInServer.Instance.LoginData.Login() ? WorkflowState.GetSelectionPane(_fusionWorkspace) : WorkflowState.GetAutodeskIDPanel());
        }

        private void HandleRequestNavigate(object sender, RequestNavigateEventArgs args)
        {
            var link = ((Hyperlink)sender).NavigateUri.ToString();
            var locale = Locale;
            // Only these ten codes rewrite the link; for ENU the link is left unchanged. Example:
            // LanguageCode "de-DE" gives "DEU", so a link containing "/ENU/" becomes "/DEU/".
            if (locale is "CHS" or "DEU" or "ESP" or "FRA" or "ITA" or "JPN" or "KOR" or "PLK" or "PTB" or "TUR")
                link = link.Replace("/ENU/", "/" + locale + "/");
            // UseShellExecute makes the OS open the URL with its default handler.
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true }); 
        }
        /// <summary>
        /// Maps Inventor's LanguageCode to the help site's three-letter code; any unlisted code
        /// falls back to ENU.
        /// </summary>
        private static string Locale => MFGInteropAddInServer.Instance.InventorApplication.LanguageCode switch
        {
            "zh-CN" => "CHS",
            "de-DE" => "DEU",
            "es-ES" => "ESP",
            "fr-FR" => "FRA",
            "it-IT" => "ITA",
            "ja-JP" => "JPN",
            "ko-KR" => "KOR",
            "pl-PL" => "PLK",
            "pt-BR" => "PTB",
            "tr-TR" => "TUR",
            _ => "ENU",
        };

        private void lblHelpLink_Click(object sender, RoutedEventArgs e)
        {
            MFGInteropAddInServer.ShowHelpTopic("REDIRECT_IDD_MFGI_WELCOMEPANE");
        }
    }
}
