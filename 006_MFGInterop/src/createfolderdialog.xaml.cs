using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MFGInterop
{
    /// <summary>
    /// Interaction logic for CreateFolderDialog.xaml
    /// </summary>
    public sealed partial class CreateFolderDialog : Window
    {
        public CreateFolderDialog(string defaultFolderName)
        {
            // Set before InitializeComponent: the property raises no change notification, so the
            // TextBox binding only shows a value that is already there when it first reads it, and
            // the selection below needs that text.
            FolderName = defaultFolderName;
            InitializeComponent();

            FolderNameTextBox.Focus();
            // Select initial default folder name
            FolderNameTextBox.SelectionStart = 0;
            FolderNameTextBox.SelectionLength = FolderNameTextBox.Text.Length;


            // this helps us ensure that the new dialog appears on the top of the factory addin's progress bars
            // (which are placed on the appropriate monitor, which might not be on top of Inventor applcation's window)
            Autodesk.InventorAddins.Common.WpfUtilities.SetOwnerWindow(this, new System.IntPtr(MFGInteropAddInServer.Instance.InventorApplication.MainFrameHWND));
        }

        public string FolderName { set; get; }

        private void createFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // The Create button is enabled only while the converter accepts the text. FolderName
            // already holds the typed name because the binding updates on every keystroke.
            this.DialogResult = true;
        }
    }

    [ValueConversion(typeof(System.String), typeof(System.Boolean))]
    internal sealed class ValidFolderNameConverter : IValueConverter
    {
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack(parameter, culture);
        }

        static object ConvertBack(object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Any non-string value, including null, counts as invalid and keeps the Create button
        /// disabled.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string name)
            {
                return SelectLocation.IsFileNameValid(name);
            }
            return false;
        }
    }

}
