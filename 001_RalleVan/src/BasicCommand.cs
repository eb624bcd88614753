/*
 * Base for commands whose availability is a stored flag that subclasses set; it starts false, and
 * CanExecuteChanged fires only when SetCanExecute actually changes the flag.
 */
using System;
using System.Windows.Input;

namespace RalleVan;

public abstract class BasicCommand : System.Windows.Input.ICommand
{
    private bool canExecute;

    public abstract void Execute(object parameter);

    public event EventHandler CanExecuteChanged;

    protected void SetCanExecute(bool value)
    {
        if (canExecute == value)
            return;
        canExecute = value;
        var canExecuteChanged = CanExecuteChanged;
        if (canExecuteChanged == null)
            return;
        canExecuteChanged(this, new EventArgs());
    }

    public bool CanExecute(object parameter)
    {
        return canExecute;
    }
}
