// Stand-in for the CAD host: its progress bar (written to standard error, as the stand-in host has
// no status bar) and its file dialog (the WinForms dialogs, which need a display).
using System;
using System.Windows.Forms;

namespace Inventor.InMemory
{
    public partial class ProgressBar : Inventor.ProgressBar
    {
        private readonly int numberOfSteps;
        private readonly string title;
        private int step;

        public ProgressBar(int numberOfSteps, string title)
        {
            this.numberOfSteps = numberOfSteps;
            this.title = title;
        }

        public string Message { get; set; }

        public void UpdateProgress()
        {
            if (step < numberOfSteps)
                step++;
            Console.Error.WriteLine($"{title} {step}/{numberOfSteps} {Message}");
        }

        public void Close() => Console.Error.WriteLine($"{title} closed");
    }

    /// <summary>FileName is empty after the user cancels.</summary>
    public partial class FileDialog : Inventor.FileDialog
    {
        public string DialogTitle { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }

        public void ShowOpen() => Show(new OpenFileDialog());

        public void ShowSave() => Show(new SaveFileDialog());

        private void Show(System.Windows.Forms.FileDialog dialog)
        {
            using (dialog)
            {
                dialog.Title = DialogTitle;
                dialog.Filter = Filter;
                dialog.InitialDirectory = InitialDirectory;
                dialog.FileName = FileName;
                FileName = dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }
    }
}
