using System.Runtime.Versioning;
using System.Windows;

namespace RalleVan;

/// <summary>
/// Cancel Command
/// </summary>
public class CancelCommand : BasicCommand
{
    private readonly Window window;
    /// <summary>
    /// Cancel Command constructor.
    /// </summary>
    /// <param name="window">The window to close.</param>
    public CancelCommand(Window window)
    {
        this.window = window;
        // Closing is always allowed, so the command is enabled as soon as it exists.
        SetCanExecute(true);
    }

    /// <summary>
    /// Cancels the dialog.
    /// </summary>
    /// <param name="parameter">no parameter used</param>
    public override void Execute(object parameter)
    {
        window.Close();
    }
}
