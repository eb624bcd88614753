/*
 * Hosts an Inventor web browser control running on CEF inside a Windows Forms window through an
 * ElementHost, and keeps the window size per key and DPI in the registry. The constructor first
 * sizes the form from stored values, then builds and initializes the browser and starts a 100 ms
 * poll. Once the browser reports it is initialized, the poll walks the host's native window tree
 * to move keyboard focus into the CEF window. Each resize restarts a 500 ms timer, so the size is
 * written back only after resizing pauses.
 */
using AddinNETFramework.Web;
using JalbeMex.WebBrowser;
using MFGInterop.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace MFGInterop.FDX
{
    internal class OnlineForm : BaseForm
    {
        private readonly ElementHost _hostControl;
        /// <summary>
        /// Start of the registry value names built by Prefix.
        /// </summary>
        private readonly string _keyName;
        private readonly IRegistryService _regSvc;
        /// <summary>
        /// Debounce timer; its tick saves the current size once resizing has paused for 500 ms.
        /// </summary>
        private readonly Timer _sizeTimer;

        public InvWebBrowserUserControl Browser { get; }

        /// <summary>
        /// Window handles on the path from the host window down to the CEF child, filled by
        /// TryToSetFocusToCefLoop and reused on every poll attempt.
        /// </summary>
        private readonly List<nint> _handlesToSetFocus = [];

        /// <summary>
        /// Создает новую форму
        /// </summary>
        public OnlineForm(string key, int initialW, int initialH, IRegistryService reg)
        {
            _keyName = key;
            _regSvc = reg;
            // Layout is suspended while CalculateSizes sets MinimumSize and Size, so the form is
            // laid out once when ResumeLayout runs.
            SuspendLayout();
            CalculateSizes(initialW, initialH);

            // Initialize Inventor WebBrowser control with CEF engine.
            Browser = new InvWebBrowserUserControl
            {
                EnableContextMenu = false,
            };
            Browser.RegisterTextEventsHandler(this);

            // Create a host control to display the browser
            _hostControl = new ElementHost
            {
                Dock = DockStyle.Fill,
            };
            
            ResumeLayout();
            Browser.Initialize();
            Controls.Add(_hostControl);
            _hostControl.Child = Browser;

            _sizeTimer = new Timer { Interval = 500 };
            _sizeTimer.Tick += new EventHandler(SizeTimer_Tick);
            SizeChanged += new EventHandler(OnlineForm_SizeChanged);

            var timer = new Timer
            {
                Interval = 100
            };
            // Polls every 100 ms until the browser reports it is initialized. The timer keeps
            // running until the CEF window is found in the host's window tree or the form is disposed.
            timer.Tick += (_, _) =>
            {
                if (Browser.IsBrowserInitialized)
                {
                    timer.Stop();
                    // The search starts at the host control's handle, because the CEF windows are
                    // created as descendants of it.
                    if (!TryToSetFocusToCef(_hostControl.Handle))
                    {
                        // if timer stopped but focus is not set, start it again
                        timer.Start();
                    }
                }
            };
            timer.Start();
            // The poll timer is only referenced by its own lambda, so it is disposed together with
            // the form.
            Disposed += (_, _) => timer.Dispose();
        }

        private void SizeTimer_Tick(object? sender, EventArgs? e)
        {
            // Stopping here makes each pause in resizing produce exactly one pair of registry
            // writes.
            _sizeTimer.Stop();
            string prefix = Prefix;
            _regSvc.SetRegIntValue(prefix + "Width", Size.Width);
            _regSvc.SetRegIntValue(prefix + "Height", Size.Height);
        }

        private void OnlineForm_SizeChanged(object? sender, EventArgs? e)
        {
            // Stop then Start resets the countdown, so a drag that fires many SizeChanged events
            // within 500 ms of each other saves only once.
            _sizeTimer.Stop();
            _sizeTimer.Start();
        }

        private string Prefix
        {
            get
            {
                double lDPI = 100;
                double rDPI = lDPI;
                // DPI.Scale turns the base value 100 into the current scale; if it gave 150, the
                // prefix for key "Online" would be "Online:150:", so each DPI keeps its own stored
                // size.
                DPI.Scale(ref lDPI, ref rDPI);
                return $"{_keyName}:{(int)lDPI}:";
            }
        }

        private void CalculateSizes(int initialW, int initialH)
        {
            // Force the DPI calculation to avoid errors in the size calculation
            string prefix = Prefix;
            OriginalSize = new Size(initialW, initialH);
            double initialWidth = initialW;
            double initialHeight = initialH;
            // The initial values are treated as a client size at a scale of 100 and scaled to the
            // current DPI; SizeFromClientSize then adds the borders so the result is a
            // whole-window size.
            DPI.Scale(ref initialWidth, ref initialHeight);
            var minSize = SizeFromClientSize(
                new Size((int)initialWidth, (int)initialHeight));
            MinimumSize = minSize;

            // If nothing is stored yet, the minimum size becomes the starting size.
            int extentX = _regSvc.GetRegIntValue(prefix + "Width", minSize.Width);
            int extentY = _regSvc.GetRegIntValue(prefix + "Height", minSize.Height);

            // Windows Forms raises a Size below MinimumSize to the minimum, so a stored value from
            // a smaller layout cannot shrink the form below it.
            Size = new Size(extentX, extentY);
        }

        public void SetStartPage(string url, bool appendTimeStamp)
        {
            Browser.Load(appendTimeStamp ? AddTimeStamp(url) : url);
        }

        public override void OnShowDevTools()
        {
            Browser.ShowDevTools();
        }

        /// <summary>
        /// Appends a timestamp at the end of URL
        /// Parameters:
        ///  urlToModify URI to be modified 
        /// Outputs: 
        ///  urlToModify modified URI
        /// </summary>
        public static string AddTimeStamp(string urlToModify)
        {
            string timeStamp =
                $"{new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds()}";
            // The bare millisecond value starts the query if the URL has no '?', giving
            // "page?<ms>", and is otherwise appended with '&', giving "page?a=1&<ms>".
            if (urlToModify.IndexOf('?') < 0)
            {
                return urlToModify + "?" + timeStamp;
            }

            return urlToModify + "&" + timeStamp;
        }

        /// <summary>
        /// Sets focus to the CEF window, Setting focus to a window makes activation focus to the window.
        /// </summary>
        /// <param name="handle">window's handle</param>
        private bool TryToSetFocusToCef(nint handle)
        {
            // Clearing is needed because the poll timer can call this again after a failed search.
            _handlesToSetFocus.Clear();
            if (TryToSetFocusToCefLoop(handle))
            {
                // The recursion collects the CEF child first and the host last, so reversing sets
                // focus from the outermost window down to the CEF child.
                _handlesToSetFocus.Reverse();
                foreach (var value in _handlesToSetFocus)
                {
                    WinApi.SetFocus(value);
                }
                return true;
            }
            return false;
        }

        private bool TryToSetFocusToCefLoop(nint handle)
        {
            StringBuilder className = new StringBuilder(256);
            // A match returns the first child of the CefBrowserWindow rather than the matched
            // window itself.
            if (WinApi.GetClassName(handle, className, className.Capacity) > 0 &&
                string.Compare(className.ToString(), "CefBrowserWindow", StringComparison.OrdinalIgnoreCase) == 0)
            {
                IntPtr cefWindow = WinApi.GetWindow(handle, WinApi.GetWindowType.GW_CHILD);
                _handlesToSetFocus.Add(cefWindow);
                return true;
            }

            // Depth-first walk: the first child, then each following sibling, recursing into each
            // one before moving on.
            for (IntPtr childHandle = WinApi.GetWindow(handle, WinApi.GetWindowType.GW_CHILD); childHandle != IntPtr.Zero; childHandle = WinApi.GetWindow(childHandle, WinApi.GetWindowType.GW_HWNDNEXT))
            {
                if (TryToSetFocusToCefLoop(childHandle))
                {
                    // Each ancestor adds itself as the recursion unwinds, which builds the path in
                    // order from the CEF child up to the host.
                    _handlesToSetFocus.Add(handle);
                    return true;
                }
            }

            // False tells the caller to try the next sibling; at the top level it makes the poll
            // timer start again.
            return false;
        }
    }

    public delegate string StringHandler();
    public delegate int IntHandler();
}
