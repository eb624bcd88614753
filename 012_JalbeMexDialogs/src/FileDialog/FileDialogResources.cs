/*
 * Lazily loads the file dialog's XAML resource dictionary on first access and looks up strings and
 * context menus in it by key.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalbeMex.Dialogs.FileDialog
{
    static class FileDialogResources
    {
        public static ResourceDictionary Instance
        {
            get
            {
                // Cached after the first successful load; if the load yields no
                // ResourceDictionary, the next access tries again.
                if (_resources == null)
                {
                    _resources = Module.LoadXAML("/InvDialogs;component/Resources/FileDialog/FileDialogRes.xaml") as ResourceDictionary;
                }
                return _resources;
            }
        }
        
        public static string GetResourceString(string key)
        {
            // A missing key gives an empty string, while a key whose value is not a string gives
            // null through the as cast.
            if (!Instance.Contains(key))
            {
                return string.Empty;
            }
            return Instance[key] as String;
        }

        public static ContextMenu GetResourceContextMenu(string key)
        {
            if (!Instance.Contains(key))
            {
                return null;
            }
            return Instance[key] as ContextMenu;
        }

        private static ResourceDictionary _resources = null;
    }
}
