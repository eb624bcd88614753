namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// Content of the navigation pane. The numbers are the ones FileDialogSettings.xml stores.
    /// </summary>
    public enum FileDialogNavPaneContentType
    {
        LastUsedTree = 0,
        WindowsNavigationTree = 1,
        InventorWorkspaceTree = 2
    }

    /// <summary>
    /// Colour scheme of the dialog window, stored as a number in FileDialogSettings.xml.
    /// </summary>
    public enum FileDialogThemeMode
    {
        Light = 0,
        Dark = 1
    }

    /// <summary>
    /// Outcome of resolving the typed text. Every value but OK names the string resource the
    /// dialog shows for it.
    /// </summary>
    internal enum EPathNameResult
    {
        OK,
        DirectoryDoesNotExist,
        CannotOpenLocation,
        NetworkNotAccessible,
        InvalidFileNameChar,
        FilePathDoesNotExist,
        FileDoesNotExist,
        FileNameIsReserved,
        FileAlreadyExists,
        LinkTargetNotAccessible
    }
}
