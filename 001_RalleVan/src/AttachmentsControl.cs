/*
 * Code-behind for an attachments view; it only loads its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalleVan;

public partial class AttachmentsControl : UserControl, System.Windows.Markup.IComponentConnector {
    public AttachmentsControl() {
        InitializeComponent();
    }
}
