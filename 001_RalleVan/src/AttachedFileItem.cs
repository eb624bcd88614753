/*
 * A bindable row for one attached file, pairing its full path with a command that removes it;
 * every setter raises PropertyChanged, even for an unchanged value.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace RalleVan;

public class AttachedFileItem : INotifyPropertyChanged
{
    private string fullPath;
    private ICommand removeCommand;

    public string FullPath
    {
        get => fullPath;
        set
        {
            fullPath = value;
            FirePropertyChanged("FullPath");
        }
    }

    public ICommand RemoveCommand
    {
        get => removeCommand;
        set
        {
            removeCommand = value;
            FirePropertyChanged("RemoveCommand");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void FirePropertyChanged([Localizable(false)] string propertyName)
    {
        // The handler is copied first so an unsubscribe between the null check and the call cannot
        // null it.
        var propertyChanged = PropertyChanged;
        if (propertyChanged == null)
            return;
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
