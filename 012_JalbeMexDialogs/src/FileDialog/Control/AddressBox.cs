using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalbeMex.Dialogs.FileDialog.Control
{
    /// <summary>
    /// The entries of the dialog's address box, newest first; the window's address combo box
    /// shows them.
    /// </summary>
    public class AddressBox
    {
        public ObservableCollection<AddressBoxItem> Items { get; } = new ObservableCollection<AddressBoxItem>();

        public void AddTail(string path)
        {
            Items.Add(new AddressBoxItem(path));
        }

        // A visited folder moves to the top
        public void AddHead(string path)
        {
            foreach (var item in Items.Where(item => string.Equals(item.Text, path, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Items.Remove(item);
            }
            Items.Insert(0, new AddressBoxItem(path));
        }
    }

    public class AddressBoxItem
    {
        public AddressBoxItem(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
