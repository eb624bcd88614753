/*
 * Hosts a WPF progress control inside a fixed-size WinForms dialog and drives it from a
 * ProcessBase. The constructor registers the form with the process and subscribes to
 * ProgressChange. Events that arrive off the UI thread are marshalled with Invoke before they
 * touch the control. Once the form is shown, the process's StartAction runs on a background task,
 * and if that task faults the form closes and the error message is shown. A cancel from the WPF
 * control reaches the process through OnEventCancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using AddinNETFramework.Web;

// ReSharper disable once CheckNamespace
namespace MFGInterop
{
    /// <summary>
    /// This form is the wrapper for the WPF control required to show the progress panel during upload and update
    /// </summary>
    public sealed class ProgressForm : System.Windows.Forms.Form, IProgressCallbacks
    {
        private readonly ProcessBase _process;

        // ReSharper disable once InconsistentNaming
        private System.Windows.Forms.Integration.ElementHost wpfWorld;

        private IContainer components;

        /// <summary>
        /// Returns null until the constructor assigns the child control.
        /// </summary>
        private ProgressWPFControl WpfControl => (ProgressWPFControl)this.wpfWorld.Child;


        public ProgressForm(ProcessBase process, string title)
        {
            _process = process;
            _process.SetProgressForm(this);
            _process.ProgressChange += ProgressChanged;
            InitializeComponent();
            // The designer size is DPI-scaled. A width below 80% of the scaled width is raised to
            // that 80%, otherwise the full scaled width is used; for example, 800 scaled to 1200
            // becomes 960, while at unchanged scale 800 stays 800.
            var width = this.Width;
            var height = this.Height;
            DPI.Scale(ref width, ref height);
            if (this.Width < width * 0.8)
            {
                this.Width = (int)(width * 0.8);
            }
            else
            {
                this.Width = width;
            }
            this.Height = height;
            Text = title;
            // The control calls back into this form through IProgressCallbacks, for example to
            // cancel.
            this.wpfWorld.Child = new ProgressWPFControl {CallBacks = this};
        }

        #region private helpers

        private void DoProgressChange(ProcessEventArgs e)
        {
            // An empty message keeps the previous label text.
            if (e.Message != string.Empty)
            {
                this.WpfControl.lblInfo.Text = e.Message;
            }
            // A negative percentage switches the bar to indeterminate mode; zero or more leaves
            // that mode and shows the value.
            if (e.Percentage >= 0)
            {
                if (this.WpfControl.progressBar.IsIndeterminate)
                {
                    this.WpfControl.progressBar.IsIndeterminate = false;
                }
                this.WpfControl.progressBar.Value = e.Percentage;
            }
            else
            {
                if (!this.WpfControl.progressBar.IsIndeterminate)
                {
                    this.WpfControl.progressBar.IsIndeterminate = true;
                }
            }
        }

        #endregion
        private void ProgressChanged(ProcessEventArgs e)
        {
            // Invoke blocks the calling thread until the UI thread has applied the update.
            if (InvokeRequired)
            {
                Invoke((Action)(() =>
                    {
                        DoProgressChange(e);
                    }));
            }
            else
            {
                DoProgressChange(e);
            }
        }

        // ReSharper disable once UnusedMember.Global
        public void EnableCancel(bool enable)
        {
            if (InvokeRequired)
            {
                Invoke((Action)(() =>
                    {
                        WpfControl.cmdCancel.IsEnabled = enable;
                    }));
            }
            else
            {
                WpfControl.cmdCancel.IsEnabled = enable;
            }
        }

        public void SafeClose()
        {
            if (InvokeRequired)
            {
                // Close must run on the UI thread, so calls from other threads go through Invoke.
                Invoke((Action)Close);
            }
            else
            {
                Close();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            // Task.Delay(1) lets the form draw before StartAction runs on a thread-pool task. The
            // second continuation runs only when that task faults; it closes the form through
            // SafeClose and then shows the error.
            base.OnShown(e);
            // call delay to show formrefresh before starting processbase
            // ReSharper disable once UnusedVariable
            var task = Task.Delay(1).ContinueWith(_ => _process.StartAction())
                .ContinueWith(t =>
                {
                    // GetBaseException unwraps the AggregateException down to the innermost error.
                    var message = t.Exception?.GetBaseException().Message;
                    SafeClose();
                    CommandUtil.ShowIFIErrorMessageBox(message);
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ProgressForm_Load(object sender, EventArgs e)
        {

        }

        public void OnEventCancel()
        {
            // Called through IProgressCallbacks; it only passes the cancel request on to the
            // process.
            _process.Cancel();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components is not null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.wpfWorld = new System.Windows.Forms.Integration.ElementHost();
            SuspendLayout();
            // 
            // wpfWorld
            // 
            this.wpfWorld.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpfWorld.Location = new System.Drawing.Point(0, 0);
            this.wpfWorld.Name = "wpfWorld";
            this.wpfWorld.Size = new System.Drawing.Size(800, 121);
            this.wpfWorld.TabIndex = 0;
            this.wpfWorld.Text = "elementHost1";
            this.wpfWorld.Child = null;
            // 
            // ProgressForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 121);
            ControlBox = false;
            Controls.Add(this.wpfWorld);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProgressForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Upload in progress";
            Load += ProgressForm_Load;
            ResumeLayout(false);
        }

        #endregion

    }
}
