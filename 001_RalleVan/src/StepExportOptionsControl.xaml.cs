using System.Windows.Controls;

namespace RalleVan
{
    /// <summary>
    /// The control that displays the export options for exports to STEP.
    /// </summary>
    public partial class StepExportOptionsControl : UserControl
    {
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public StepExportOptionsControl()
        {
            // This loads the XAML layout and must run before any named child element is used.
            InitializeComponent();
        }
    }
}
