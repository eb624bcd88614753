// Stand-in for the CAD host: the in-memory application that stubs/Host creates and hands to an
// add-in. It holds the documents and the user interface in memory and shows no window.
using System.Threading;

namespace Inventor.InMemory
{
    public partial class Application : Inventor.Application
    {
        private readonly ManualResetEvent quit = new ManualResetEvent(false);

        public Application()
        {
            Documents = new Documents(this);
            DesignProjectManager = new DesignProjectManager((Documents)Documents);
            UserInterfaceManager = new UserInterfaceManager((ControlDefinitions)CommandManager.ControlDefinitions);
            ((UserInterfaceManager)UserInterfaceManager).Application = this;
        }

        /// <summary>
        /// This gives default(ObjectTypeEnum), while the host gives kApplicationObject.
        /// </summary>
        public ObjectTypeEnum Type => default;
        public Inventor.SoftwareVersion SoftwareVersion { get; } = new SoftwareVersion();
        public Inventor.ApplicationEvents ApplicationEvents { get; } = new ApplicationEvents();
        public Inventor.ApplicationAddIns ApplicationAddIns { get; } = new ApplicationAddIns();
        public Inventor.TransientObjects TransientObjects { get; } = new TransientObjects();
        public Inventor.GeneralOptions GeneralOptions { get; } = new GeneralOptions();
        public Inventor.ColorScheme ActiveColorScheme { get; } = new ColorScheme();
        public Inventor.Documents Documents { get; }
        public _Document ActiveDocument => ((Documents)Documents).Active;
        /// <summary>
        /// This is always 0, unlike the host, which gives the handle of its main window.
        /// </summary>
        public int MainFrameHWND => 0;
        public Inventor.CommandManager CommandManager { get; } = new CommandManager();
        public Inventor.HelpManager HelpManager { get; } = new HelpManager();
        public Inventor.UserInterfaceManager UserInterfaceManager { get; }

        public void CreateFileDialog(out Inventor.FileDialog Dialog) => Dialog = new FileDialog();

        /// <summary>
        /// DisplayInStatusBar, AllowCancel and HWND are ignored here, while the host shows the bar
        /// where asked and can offer a cancel button.
        /// </summary>
        public Inventor.ProgressBar CreateProgressBar(bool DisplayInStatusBar, int NumberOfSteps, string Title,
            bool AllowCancel = false, int HWND = 0) => new ProgressBar(NumberOfSteps, Title);

        /// <summary>
        /// Asks the host to end, unless an add-in cancels it: the documents are closed, and stubs/Host,
        /// which waits for this after its --wait step, goes on.
        /// </summary>
        public void Quit()
        {
            if (((ApplicationEvents)ApplicationEvents).RaiseOnQuitApplication())
                return;
            ((Documents)Documents).CloseAll();
            quit.Set();
        }

        public void WaitForQuit() => quit.WaitOne();
    }

    /// <summary>The site the host hands to an add-in's Activate. Its licence answers always refuse.</summary>
    public partial class ApplicationAddInSite : Inventor.ApplicationAddInSite
    {
        public ApplicationAddInSite(Inventor.Application application) => Application = application;

        public ObjectTypeEnum Type => default;
        public Inventor.Application Application { get; }
        public string LicenseChallenge() => "";
        public AddInLicenseStatusEnum LicenseResponse(string Response) => AddInLicenseStatusEnum.kAddInLicenseStatusUnlicensed;
    }

    public partial class SoftwareVersion : Inventor.SoftwareVersion
    {
        public string DisplayVersion => "2025 (stand-in)";
        public ProductEditionEnum ProductEdition => ProductEditionEnum.kProductEditionInventor;
    }

    public partial class ColorScheme : Inventor.ColorScheme
    {
        public Inventor.Color ScreenColor { get; } = Color.Of(255, 255, 255);
    }

    public partial class Color : Inventor.Color
    {
        public double Opacity { get; set; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    public partial class GeneralOptions : Inventor.GeneralOptions
    {
        public string TextAppearance { get; set; } = "Tahoma";
        public int TextSize { get; set; } = 8;
        public ObjectTypeEnum Type => default;
    }

    public partial class TransientObjects : Inventor.TransientObjects
    {
        public Inventor.NameValueMap CreateNameValueMap() => new NameValueMap();
    }
}
