/*
 * Bindable state for an attachments view: the list of attached files plus browse and close
 * commands, all assigned from outside. Replacing AttachedFiles raises PropertyChanged for the
 * whole collection, while adding or removing items is reported by the ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace RalleVan;

public class AttachmentsViewModel : INotifyPropertyChanged
{
    private ObservableCollection<AttachedFileItem> attachedFiles;
    private System.Windows.Input.ICommand browseCommand;
    private System.Windows.Input.ICommand closeCommand;

    public ObservableCollection<AttachedFileItem> AttachedFiles
    {
        get => attachedFiles;
        set
        {
            attachedFiles = value;
            FirePropertyChanged("AttachedFiles");
        }
    }

    public System.Windows.Input.ICommand BrowseCommand
    {
        get => browseCommand;
        set
        {
            browseCommand = value;
            FirePropertyChanged("BrowseCommand");
        }
    }

    public System.Windows.Input.ICommand CloseCommand
    {
        get => closeCommand;
        set
        {
            closeCommand = value;
            FirePropertyChanged("CloseCommand");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void FirePropertyChanged([Localizable(false)] string propertyName)
    {
        // Copying the handler to a local keeps the null check and the call on the same delegate.
        var propertyChanged = PropertyChanged;
        if (propertyChanged == null)
            return;
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
