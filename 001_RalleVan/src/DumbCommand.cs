/*
 * Wraps an action as a command that is always executable and ignores its parameter; Execute simply
 * runs the action.
 */
using System;
using System.Windows.Input;


namespace RalleVan;

public class DumbCommand : System.Windows.Input.ICommand
{
    private readonly Action action;

    public DumbCommand(Action action)
    {
        this.action = action;
        var canExecuteChanged = CanExecuteChanged;
        if (canExecuteChanged == null)
            return;
        canExecuteChanged(null, null);
    }

    public void Execute(object parameter)
    {
        // A null action passed to the constructor makes this throw NullReferenceException.
        action();
    }

    public bool CanExecute(object parameter)
    {
        return true;
    }

    public event EventHandler CanExecuteChanged;
}
