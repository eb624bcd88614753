/*
 * Keeps a browser-hosted dialog hidden until its page is ready: the constructor sets opacity to
 * zero, and the form becomes visible only when the browser reports a title without "://". Browser
 * text events may arrive off the UI thread, so each one passes through DoOnUiThread before
 * reaching the overridable handlers. When the handle is created, a Show DevTools item is added to
 * the window's system menu, and WndProc routes that item to OnShowDevTools. ResizeFromPage lets
 * the page ask for a new client size while the window keeps its centre.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JalbeMex.WebBrowser;

namespace MFGInterop.FDX
{
    public abstract class BaseForm : System.Windows.Forms.Form,
        IWebBrowserTextEvents
    {
        /// <summary>
        /// User32 P/Invoke declarations; the constants are the Win32 values for the system-command
        /// message and for the string and separator menu flags.
        /// </summary>
        internal class WinApi
        {
            internal const int WM_SYSCOMMAND = 0x0112;
            internal const int MF_STRING = 0x0;
            internal const int MF_SEPARATOR = 0x800;

            [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

            [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            internal static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern IntPtr GetWindow(IntPtr hWnd, GetWindowType uCmd);

            [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            internal static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern IntPtr SetFocus(IntPtr hWnd);

            internal enum GetWindowType : uint
            {
                GW_HWNDFIRST = 0,
                GW_HWNDLAST = 1,
                GW_HWNDNEXT = 2,
                GW_HWNDPREV = 3,
                GW_OWNER = 4,
                GW_CHILD = 5,
                GW_ENABLEDPOPUP = 6,
            }
        }

        /// <summary>
        /// Command ID of the added system menu item; WndProc matches the WParam of WM_SYSCOMMAND
        /// against it.
        /// </summary>
        private const int SYS_MNU_DEVTOOLS_ID = 100;

        protected BaseForm()
        {
            // Layout is suspended while the window properties are set, then resumed without
            // forcing a layout pass.
            SuspendLayout();
            Opacity = 0.0f; // Hide form initially
            AutoScaleMode = AutoScaleMode.None;
            MaximizeBox = MinimizeBox = false;
            Name = "";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        /// <summary>
        /// A page request equal to this size counts as no change; it stays 0x0 unless a derived
        /// form assigns it.
        /// </summary>
        protected Size OriginalSize = new Size(0, 0);


        /// <summary>
        /// Runs f on the thread that owns the handle; Invoke is synchronous, so a caller on another
        /// thread blocks until f finishes, and on the UI thread f runs directly.
        /// </summary>
        public void DoOnUiThread(Action f)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(f));
            }
            else
            {
                f();
            }
        }

        public void ResizeFromPage(int w, int h)
        {
            DoOnUiThread(() =>
            {
                var s = ClientSize;
                // Returns early only when each dimension is -1, equals the current client size or
                // equals OriginalSize; if either one differs, both values that are not -1 are
                // applied.
                if (w == -1 || s.Width == w || w == OriginalSize.Width)
                {
                    if (h == -1 || s.Height == h || h == OriginalSize.Height)
                    {
                        return;
                    }
                }

                // Example: client width 800 and a requested width of 1000 give nw = Width + 200
                // and nl = Left - 100, so the window grows by 200 and stays centred; integer
                // division drops half a pixel on odd deltas.
                var nl = Left; var nt = Top; var nw = Width; var nh = Height;
                if (w != -1)
                {
                    nw += (w - s.Width);
                    nl -= (w - s.Width) / 2;
                }
                if (h != -1)
                {
                    nh += (h - s.Height);
                    nt -= (h - s.Height) / 2;
                }
                SuspendLayout();
                Left = nl;
                Top = nt;
                Width = nw;
                Height = nh;
                ResumeLayout();
            });
        }

        /// <summary>
        /// The menu is taken with bRevert false, so the items go on this window's own system menu:
        /// first a separator, then the DevTools entry with SYS_MNU_DEVTOOLS_ID.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            IntPtr hSysMenu = WinApi.GetSystemMenu(Handle, false);
            WinApi.AppendMenu(hSysMenu, WinApi.MF_SEPARATOR, 0, string.Empty);
            WinApi.AppendMenu(hSysMenu, WinApi.MF_STRING, SYS_MNU_DEVTOOLS_ID, "Show DevTools...");
        }

        /// <summary>
        /// Only the DevTools command is consumed; every other message, including other system
        /// commands, goes to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WinApi.WM_SYSCOMMAND)
            {
                if ((int)m.WParam == SYS_MNU_DEVTOOLS_ID)
                {
                    OnShowDevTools();
                    return;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Does nothing here; derived forms override it to react to the system menu item.
        /// </summary>
        public virtual void OnShowDevTools()
        {
        }

        #region IWebBrowserTextEvents

        /// <summary>
        /// These explicit interface members move each browser notification onto the UI thread, then
        /// call the public virtual handler of the same name.
        /// </summary>
        void IWebBrowserTextEvents.OnBrowserTitleChanged(string newTitle)
        {
            DoOnUiThread(() =>
            {
                OnBrowserTitleChanged(newTitle);
            });
        }

        void IWebBrowserTextEvents.OnBrowserAddressChanged(string newAddress)
        {
            DoOnUiThread(() =>
            {
                OnBrowserAddressChanged(newAddress);
            });
        }

        void IWebBrowserTextEvents.OnWindowStatusChanged(string newStatus)
        {
            DoOnUiThread(() =>
            {
                OnWindowStatusChanged(newStatus);
            });
        }

        #endregion // IWebBrowserTextEvents

        #region Virtual IWebBrowserTextEvents

        /// <summary>
        /// A title containing "://" is ignored, so the form stays hidden and its caption is
        /// unchanged; any other title makes the form opaque and becomes the caption.
        /// </summary>
        public virtual void OnBrowserTitleChanged(string newTitle)
        {
            if (-1 == newTitle.IndexOf("://", StringComparison.Ordinal))
            {
                Opacity = 1.0f; // Show page
                Text = newTitle;
            }
        }

        /// <summary>
        /// No-op defaults for derived forms to override.
        /// </summary>
        public virtual void OnBrowserAddressChanged(string newAddress)
        {
        }

        public virtual void OnWindowStatusChanged(string newStatus)
        {
        }

        #endregion // Virtual IWebBrowserTextEvents
    }
}
