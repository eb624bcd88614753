using System;
using System.Windows;

namespace JalbeMex.Dialogs
{
    internal static class Module
    {
        /// <summary>
        /// Loads a XAML component of this assembly by its pack path, such as
        /// "/InvDialogs;component/...".
        /// </summary>
        internal static object LoadXAML(string path)
        {
            return Application.LoadComponent(new Uri(path, UriKind.RelativeOrAbsolute));
        }
    }
}
