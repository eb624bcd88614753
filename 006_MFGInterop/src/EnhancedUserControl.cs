/*
 * Base WPF user control that follows the shared UI theme. Its Theme and Background are bound to
 * the theme manager. It calls a subclass's InitializeComponent by reflection. It keeps a
 * thread-safe flag that is set once the control is deactivated. While the control is loaded, a
 * window hook answers WM_GETDLGCODE so a hosting Win32 dialog passes all keys to the control
 * instead of using them for dialog navigation.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using Autodesk.UIModel;

namespace MFGInterop
{
    public class EnhancedUserControl : UserControl, IThemeSupport
    {
        /// <summary>
        /// Bound to the theme manager's current theme in the constructor, so subclasses can read or
        /// bind to the live theme.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(UIMColorTheme), typeof(EnhancedUserControl), new PropertyMetadata(null));

        private bool _wasDeactivated = false;

        // Win32 constants for custom key handling
        private const uint DLGC_WANTARROWS = 0x0001;
        private const uint DLGC_WANTTAB = 0x0002;
        private const uint DLGC_WANTALLKEYS = 0x0004;
        private const uint DLGC_HASSETSEL = 0x0008;
        private const uint DLGC_WANTCHARS = 0x0080;
        private const uint WM_GETDLGCODE = 0x0087;

        // Stores the reference to the HwndSource to clean up the association when the control is unloaded.
        private HwndSource _hwndSource;

        // Stores the hook to clean up the association when the control is unloaded.
        private HwndSourceHook _hwndSourceHook;

        private readonly object _lockObject = new();

        public EnhancedUserControl()
        {
            // Both bindings use the theme manager instance as their source, so a theme change
            // updates Theme and the panel background without further code.
            Binding bindTheme = new("UIMTheme") { Source = UIMThemeManager.Instance };
            this.SetBinding(ThemeProperty, bindTheme);

            Binding binding = new("UIMTheme.PanelBackground")
            {
                Source = UIMThemeManager.Instance
            };
            this.SetBinding(BackgroundProperty, binding);

            this.Loaded += EnhancedUserControl_Loaded;
            this.Unloaded += EnhancedUserControl_Unloaded;

            // Call InitializeComponent using reflection to avoid dependency on generated code
            TryToCallInitializeComponent();
        }

        public UIMColorTheme Theme
        {
            get { return (UIMColorTheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// Finds only a public method with that name on the runtime type. It runs from this base
        /// constructor, before the subclass constructor body. A missing method is skipped, and any
        /// exception is ignored.
        /// </summary>
        private void TryToCallInitializeComponent()
        {
            try
            {
                MethodInfo? method = this.GetType().GetMethod("InitializeComponent");

                method?.Invoke(this, null);
            }
            catch
            {
                // Ignore exceptions if we can't call InitializeComponent
            }
        }

        public bool WasDeactivated
        {
            get
            {
                lock (_lockObject)
                {
                    return _wasDeactivated;
                }
            }
        }

        public virtual void OnDeactivate()
        {
            // Subclass override me to know when this control no longer visible or the container lost focus.
        }

        /// <summary>
        /// OnDeactivate runs while the lock is held, so a WasDeactivated read on another thread
        /// waits until the override has finished. Nothing in this class sets the flag back to
        /// false.
        /// </summary>
        public void Deactivate()
        {
            lock (_lockObject)
            {
                _wasDeactivated = true;
                OnDeactivate();
            }
        }

        private void EnhancedUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (_hwndSource != null)
            {
                _hwndSourceHook = new HwndSourceHook(ChildHwndSourceHook);
                _hwndSource.AddHook(_hwndSourceHook);
            }
        }

        private void EnhancedUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_hwndSource != null && _hwndSourceHook != null)
            {
                _hwndSource.RemoveHook(_hwndSourceHook);
                _hwndSource = null;
                _hwndSourceHook = null;
            }
        }

        /// <summary>
        /// WM_GETDLGCODE asks which keys a control wants. Returning the combined flags (0x008F) and
        /// marking the message handled keeps arrows, Tab and characters in the control. Every other
        /// message is left unhandled.
        /// </summary>
        private static IntPtr ChildHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETDLGCODE)
            {
                handled = true;
                return new IntPtr(DLGC_WANTALLKEYS | DLGC_WANTARROWS | DLGC_WANTTAB | DLGC_HASSETSEL | DLGC_WANTCHARS);
            }
            return IntPtr.Zero;
        }
    }
}
