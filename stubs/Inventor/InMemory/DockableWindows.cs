// Stand-in for the CAD host: its dockable windows (a title and whether it is shown; the stand-in
// host draws no window).
using System;
using System.Collections.Generic;

namespace Inventor.InMemory
{
    public partial class UserInterfaceManager
    {
        public Inventor.DockableWindows DockableWindows { get; } = new DockableWindows();
    }

    public partial class DockableWindows : Inventor.DockableWindows
    {
        private readonly List<DockableWindow> windows = new List<DockableWindow>();

        /// <summary>The internal name must be new; the window starts hidden.</summary>
        public Inventor.DockableWindow Add(string ClientId, string InternalName, string Title)
        {
            if (windows.Exists(w => w.InternalName == InternalName))
                throw new ArgumentException($"A dockable window named '{InternalName}' already exists.");
            var window = new DockableWindow(this, ClientId, InternalName) { Title = Title };
            windows.Add(window);
            return window;
        }

        /// <summary>
        /// A name that is not held gives null in this stub, where Inventor's Item raises an error.
        /// </summary>
        public DockableWindow this[string InternalName] => windows.Find(w => w.InternalName == InternalName);

        internal void Remove(DockableWindow window) => windows.Remove(window);
    }

    public partial class DockableWindow : Inventor.DockableWindow
    {
        private readonly DockableWindows windows;

        public DockableWindow(DockableWindows windows, string clientId, string internalName)
        {
            this.windows = windows;
            ClientId = clientId;
            InternalName = internalName;
        }

        public string ClientId { get; }
        public string InternalName { get; }
        public string Title { get; set; }
        public bool Visible { get; set; }

        public void Delete() => windows.Remove(this);
    }
}
