/*
 * Runs the 3D PDF export from a dialog's view model. The command is enabled only while the
 * template file and the output folder exist, and it asks before overwriting an existing output
 * file. Publish checks that the active Inventor document is saved, can store the dialog options as
 * preferences, exports a temporary STEP file when an attachment is requested, and builds a recipe
 * of sections, units, views and suppressed attributes. RunCoreWrapper writes that recipe to a temp
 * file, registers the Inventor application in the COM running object table, and starts
 * corewrapper.exe and waits for it while a background thread feeds pipe progress into an Inventor
 * progress bar. Any text left in the corewrapper log counts as a problem: it is shown and the PDF
 * is not opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using RalleVan.Properties;
using Inventor;
using Application = Inventor.Application;
using Color = Inventor.Color;
using DialogResult = System.Windows.Forms.DialogResult;
using File = System.IO.File;
using FileMode = System.IO.FileMode;
using MessageBox = System.Windows.Forms.MessageBox;
using NamedPipeServerStream = System.IO.Pipes.NamedPipeServerStream;
using Path = System.IO.Path;
using ProductEditionEnum = Inventor.ProductEditionEnum;
using ProgressBar = Inventor.ProgressBar;
using Window = System.Windows.Window;

namespace RalleVan
{
    [SupportedOSPlatform("windows")]
    internal sealed class PublishCommand : BasicCommand
    {
        /// <summary>
        /// Passed as the flags to IRunningObjectTable.Register, so the table keeps a strong
        /// reference to the registered object until Revoke is called.
        /// </summary>
        private const int RotFlagsRegistrationKeepsAlive = 1;

        /// <summary>
        /// May be null. When it is, no dialog is closed, no progress bar is created and no log
        /// window is shown.
        /// </summary>
        private readonly Window window;
        private readonly PdfExportViewModel viewModel;
        private readonly Application inventorApplication;
        private readonly AutomationInterface automationInterface;

        public PublishCommand(Window window, PdfExportViewModel viewModel, Application inventorApplication, AutomationInterface automationInterface)
        {
            this.window = window;
            this.viewModel = viewModel;
            this.inventorApplication = inventorApplication;
            this.automationInterface = automationInterface;
            // Only template and output path changes re-run the check; the call right after this
            // gives the command a correct initial state.
            viewModel.PropertyChanged += ViewModelPropertyChanged;
            EvaluateCanExecute();
        }

        [Localizable(false)]
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TemplateFile":
                case "OutputPath":
                    EvaluateCanExecute();
                    break;
            }
        }

        private void EvaluateCanExecute()
        {
            try
            {
                // A null or empty TemplateFile makes FileInfo throw, and the catch below turns
                // that into a disabled command.
                var templateFileExists = new FileInfo(viewModel.TemplateFile).Exists;
                // For example, OutputPath "C:\out\a.pdf" gives "C:\out", which must exist. A root
                // path such as "C:\" gives null, which also disables the command.
                var outputDirectory = Path.GetDirectoryName(viewModel.OutputPath);
                var outputDirectoryExists = outputDirectory != null && new DirectoryInfo(outputDirectory).Exists;
                SetCanExecute(templateFileExists && outputDirectoryExists);
            }
            catch
            {
                SetCanExecute(false);
            }
        }

        public override void Execute(object parameter)
        {
            string outputFile = viewModel.OutputPath;
            try
            {
                // Declining the overwrite cancels the publish. A failure while checking only shows
                // its message, and publishing still goes ahead.
                if (File.Exists(outputFile))
                {
                    if (AskUserYesNoQuestion(Resources.PublishCommand_Execute_The_output_file_exists__Do_you_want_to_overwrite_it_) ==
                        DialogResult.No)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowUserInfoMessage(ex.Message);
            }
            string logMessage;
            // Passing true saves the options, and Publish then builds its own STEP options, so
            // null is fine here.
            Publish(true, null, out logMessage);
       }

        /// <summary>
        /// On an early exit logMessage is the message of that exit; otherwise it is corewrapper's
        /// log, empty on success.
        /// </summary>
        public void Publish(bool saveOptionsToPreferences, StepOptionsViewModel stepOptionsViewModel, out string logMessage)
        {
            // On failure logMessage already holds the reason, so returning here keeps it for the
            // caller.
            string activeFileFullPath = MakeSureFileExists(out logMessage);
            if (activeFileFullPath == null)
                return;

            string outputFile = viewModel.OutputPath;
            try
            {
                if (File.Exists(outputFile))
                {
                    // Opening with FileMode.Create truncates an existing output file to zero
                    // length. It fails with an IOException when another process holds the file.
                    using (File.Open(outputFile, FileMode.Create, FileAccess.Write)) { }
                }
            }
            catch (IOException ex)
            {
                // Only this HResult stops the publish with the "file already open" message. Other
                // IOExceptions are ignored, while non-IO exceptions propagate to the caller.
                if (ex.HResult == unchecked((int)0x80070020))
                {
                    ShowUserInfoMessage(logMessage = Resources.It_appears_that_the_output_file_is_already_open__If_you_are_viewing_it_with_Adobe_Reader__please_close_the_document_);
                    return;
                }
            }

            // When this is false the caller must supply stepOptionsViewModel, because it goes
            // straight to the STEP export.
            if (saveOptionsToPreferences)
            {
                var pref = new PdfPublishingPreferences()
                {
                    AttachStepFileToPdf = viewModel.AttachStepFile,
                    OpenPdfAutomatically = viewModel.OpenPdfAutomatically,
                    TemplateFile = viewModel.TemplateFile,
                    ExportVisualizationMeshQuality = (Quality)viewModel.MeshQuality,
                    IsExportScopeLimitedToVisibleEntities = viewModel.IsExportScopeLimitedToVisibleEntities
                };

                // Loads whatever RecentTemplateFiles the new preferences object holds and makes
                // the current template the latest entry. It then writes the list back so Save
                // stores it.
                var recentTemplateFiles = new RecentlyUsedFiles();
                recentTemplateFiles.Load(pref.RecentTemplateFiles);
                recentTemplateFiles.LatestUsedFile = viewModel.TemplateFile;
                pref.RecentTemplateFiles = recentTemplateFiles.Serialize();

                pref.Save();

                stepOptionsViewModel = new StepOptionsViewModel(pref);
            }

            // Returns "" when no STEP file is attached, whether it was not requested or its export
            // failed. That is why the file is deleted further down only when the value is not "".
            string step = CreateStepFileIfNeeded(stepOptionsViewModel);

            var recipeTemplatePath = viewModel.TemplateFile;
            PdfLengthUnit documentLengthUnit = GetActiveLengthUnit();
            // Only the external content section carries file names: the full paths of the files
            // attached in the dialog.
            var externalContent = new SectionDetails(PdfSectionId.ExternalContent, "External Content", true, false)
            {
                FileNames = new List<string>(viewModel.AttachedFiles.Select(af => af.FullPath))
            };
            var sections = new Dictionary<PdfSectionId, SectionDetails>
                               {
                                {PdfSectionId.TitleBlock, new SectionDetails(PdfSectionId.TitleBlock, "Title Block Table", false, false)},
                                {PdfSectionId.Template, new SectionDetails(PdfSectionId.Template, "3D & Template")},
                                {PdfSectionId.BomTables, new SectionDetails(PdfSectionId.BomTables, "BOM Tables", false, false)},
                                {PdfSectionId.Objects, new SectionDetails(PdfSectionId.Objects, "Objects", false, false)},
                                {PdfSectionId.ExternalContent, externalContent}
                               };
            // Uses the first four characters of the display version as a year-like number. For
            // example, a version starting with "2022" gives 2022, which passes the model state
            // name. A shorter or non-numeric prefix throws.
            var inventorVersion = int.Parse(inventorApplication.SoftwareVersion.DisplayVersion.Substring(0, 4));
            var recipe = RecipeCreator.CreateRecipe(
                activeFileFullPath,
                viewModel.IsExportScopeLimitedToVisibleEntities,
                (Quality) viewModel.MeshQuality,
                outputFile,
                documentLengthUnit,
                recipeTemplatePath,
                step,
                true,
                InventorColorToDrawingColor(inventorApplication.ActiveColorScheme.ScreenColor),
                true, // Always publish shaded.
                inventorVersion >= 2022 ? inventorApplication.ActiveDocument.ModelStateName : "",
                sections.Values,
                BuildSuppressedAttributes(viewModel.AttributeTree),
                BuildViewsToDelete(viewModel.Views),
                BuildViewsToKeep(viewModel.Views));

            if (window != null)
                window.Close();

            var problemLogged = RunCoreWrapper(recipe, out logMessage);

            // The STEP file is only needed while corewrapper reads the recipe, so it is removed
            // once the process is done.
            if (step != "")
                File.Delete(step);

            // The PDF opens only when the corewrapper log was empty after cleanup and the user
            // asked for it.
            if (!problemLogged && viewModel.OpenPdfAutomatically)
            {
                try
                {
                    // UseShellExecute hands the path to the shell, so whatever application is
                    // registered for the file opens it.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(outputFile) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ShowUserInfoMessage(Resources.Unable_to_automatically_open_the_PDF_);
                }
            }
        }

        private IEnumerable<string> BuildViewsToDelete(IEnumerable<ViewItem> views)
        {
            // The returned sequences are lazy and are evaluated when the recipe creator enumerates
            // them. Only views whose IsIncluded equals exactly false, or for the keep list exactly
            // true, are taken.
            return views.Where(v => v.IsIncluded == false).Select(v => v.Name);
        }

        private IEnumerable<string> BuildViewsToKeep(IEnumerable<ViewItem> views)
        {
            return views.Where(v => v.IsIncluded == true).Select(v => v.Name);
        }

        private string[] BuildSuppressedAttributes(IEnumerable<AttributeTreeItem> attributeTree)
        {
            // Only second-level items are checked. A child whose IsIncluded is null or false is
            // suppressed, while parents are never listed. The two fixed names are always added, so
            // the array is never empty.
            return attributeTree
                .SelectMany(parent => parent.Children, (parent, child) => new {parent, child})
                .Where(c => !c.child.IsIncluded.HasValue || c.child.IsIncluded.Value == false)
                .Select(c => c.child.Name)
                .Concat(new[]{"BOM Structure"})
                .Concat(new[] { "Document Filename" })
                .ToArray();
        }

        [SupportedOSPlatform("windows")]
        private System.Drawing.Color InventorColorToDrawingColor(Color color)
        {
            // Opacity is scaled to an alpha byte and truncated: 0.5 gives 127, 1.0 gives 255.
            return System.Drawing.Color.FromArgb((int)(color.Opacity * 255), color.Red, color.Green, color.Blue);
        }

        private string CreateStepFileIfNeeded(StepOptionsViewModel exportOptions)
        {
            if (!viewModel.AttachStepFile)
                return "";

            var activeFileFullPath = InventorUtils.GetActiveFileFullPath(inventorApplication);
            var documentName = Path.GetFileNameWithoutExtension(activeFileFullPath);

            // GetFileNameWithoutExtension returns null only when the path itself is null.
            if (documentName == null)
            {
                ShowUserInfoMessage(Resources.Unable_to_get_active_file_path_for_step_file_);
                return "";
            }

            var tempFilePath = Path.Combine(Path.GetTempPath(), documentName);

            var index = 1;
            // Digits pile up on the base name rather than replacing it. If Part.step and
            // Part1.step both exist, the next try is Part12.step.
            while (File.Exists(tempFilePath + ".step"))
            {
                tempFilePath = tempFilePath + (index++);
            }

            tempFilePath = tempFilePath + ".step";

            try
            {
                InventorUtils.ExportToStep(inventorApplication, tempFilePath, exportOptions);
            }
            catch (Exception ex)
            {
                ShowUserInfoMessage(ex.Message);
                return "";
            }

            return tempFilePath;
        }

        [SupportedOSPlatform("windows")]
        private void SaveActiveDocument()
        {
            var doc = inventorApplication.ActiveDocument;
            if (doc != null) doc.Save();
        }

        private bool IsActiveDocumentDirty
        {
            get
            {
                var doc = inventorApplication.ActiveDocument;
                if (doc == null)
                    return false;
                return doc.Dirty;
            }
        }

        private DialogResult AskUserYesNoQuestion(string message)
        {
            return MessageBox.Show(message, Resources.Question, MessageBoxButtons.YesNo);
        }

        private string MakeSureFileExists(out string message) // returns file path, null if unable to, message then says why
        {
            message = Resources.The_file_must_be_saved_first_before_it_can_be_exported_to_3D_PDF_;
            // The save prompt appears only in the full Inventor edition, and only when the active
            // document has unsaved changes.
            if (inventorApplication.SoftwareVersion.ProductEdition == ProductEditionEnum.kProductEditionInventor &&
                IsActiveDocumentDirty)
            {
                if (AskUserYesNoQuestion(Resources.Save_file_first_) == DialogResult.Yes) SaveActiveDocument();
                else return null;
            }

            var activeFileFullPath = InventorUtils.GetActiveFileFullPath(inventorApplication);
            if (string.IsNullOrEmpty(activeFileFullPath))
            {
                ShowUserInfoMessage(message);
                return null;
            }

            if (!File.Exists(activeFileFullPath))
            {
                ShowUserInfoMessage(message = string.Format(Resources.The_saved_file_is_missing_from_the_storage_location___0___, activeFileFullPath));
                return null;
            }

            // A null message signals success to Publish.
            message = null;
            return activeFileFullPath;
        }

        private PdfLengthUnit GetActiveLengthUnit()
        {
            switch (inventorApplication.ActiveDocument.UnitsOfMeasure.LengthUnits)
            {
                // Database length units are treated as centimeters.
                case UnitsTypeEnum.kDatabaseLengthUnits:
                case UnitsTypeEnum.kCentimeterLengthUnits:
                    return PdfLengthUnit.Centimeter;
                case UnitsTypeEnum.kMillimeterLengthUnits:
                    return PdfLengthUnit.Millimeter;
                case UnitsTypeEnum.kMeterLengthUnits:
                    return PdfLengthUnit.Meter;
                case UnitsTypeEnum.kInchLengthUnits:
                    return PdfLengthUnit.Inch;
                case UnitsTypeEnum.kFootLengthUnits:
                    return PdfLengthUnit.Foot;
                case UnitsTypeEnum.kMileLengthUnits:
                    return PdfLengthUnit.Mile;
                default:
                    ShowUserInfoMessage(Resources.Unsupported_length_units__Using_meters_as_the_PDF_display_units_);
                    return PdfLengthUnit.Meter;
            }
        }

        /// <summary>
        /// Resolves a "Selmevex" folder beside the executing assembly. It returns null when the
        /// assembly location has no directory.
        /// </summary>
        private string GetSelmevexCoreRootPath()
        {
            var executableDirectoryPath =  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(executableDirectoryPath))
                return null;

            return Path.Combine(executableDirectoryPath, "Selmevex");
        }        
        
        private string GetCoreWrapperPath()
        {
            var selmevexCoreRootPath = GetSelmevexCoreRootPath();
            // A null path falls through to StartCoreProcess, where File.Exists(null) is false, so
            // the user sees the missing-core message.
            return selmevexCoreRootPath != null ? Path.Combine(selmevexCoreRootPath, "corewrapper.exe") : null;
        }

        private bool RunCoreWrapper(string recipe, out string logMessage)
        {
            // A cookie of 0 means nothing was registered. Revoke runs only when the cookie is
            // non-zero and the table was obtained.
            int cookie = 0;
            IRunningObjectTable table = null;

            try
            {
                // Both COM calls return 0 (S_OK) on success. Registration happens only when both
                // succeed, so a failure here only skips the lookup source for core and does not
                // stop publishing.
                if (GetRunningObjectTable(0, out table) == 0
                    && CreateItemMoniker("", "SELMEVEX CORE 3D PDF PUBLISHING INVENTOR OBJECT SOURCE", out IMoniker nameMoniker) == 0)
                {
                    // Register the Inventor application object in the running object table for core.exe.
                    cookie = table.Register(RotFlagsRegistrationKeepsAlive, inventorApplication, nameMoniker);
                }
            }
            catch (Exception)
            {
                // Ignore exceptions that occur registering the object source.
            }

            bool problemLogged = false;
            // GetTempFileName creates an empty file, so appending writes the recipe as the whole
            // content.
            string corewrapperRecipeFileName = Path.GetTempFileName();
            File.AppendAllText(corewrapperRecipeFileName, recipe);

            // This is also created empty. If corewrapper never writes to it, the log stays empty,
            // which counts as success.
            string corewrapperLogFileName = Path.GetTempFileName();

            ProgressBar progressBar = null;
            if (window != null)
            {
                progressBar = inventorApplication.CreateProgressBar(false, 100, Resources.Creating_3D_PDF___, false, 0);
                progressBar.UpdateProgress();
            }

            // The host's process id is part of the name, so each host process uses its own pipe
            // name. The same name goes to corewrapper through -progressPipe.
            var progressPipe = "InventorAddIn" + System.Diagnostics.Process.GetCurrentProcess().Id;

            var progressTaskData = new ProgressTaskData(progressBar, progressPipe );
            var thread = new Thread(UpdateProgressBar) { IsBackground = true };
            // The pipe server thread starts before the process so it is already listening when
            // core connects.
            thread.Start(progressTaskData);

            Assembly assembly = Assembly.GetExecutingAssembly();

            automationInterface.AllowOnce();
            var process = StartCoreProcess(
                GetCoreWrapperPath(),
                $"-recipeFile \"{corewrapperRecipeFileName}\" -logFile \"{corewrapperLogFileName}\" -id 1 -deletecax False -deletecad False -progressPipe {progressPipe} -callerlocation \"{assembly.Location}\"",
                out var startMessage);
            if (process != null)
            {
                // Started reading the progress from core.
                progressTaskData.CoreProcess = process;

                // Blocks the calling thread until corewrapper exits. The progress thread keeps
                // moving the bar meanwhile.
                process.WaitForExit();
            }

            if (thread.IsAlive)
            {
                var start = DateTime.Now;
                var wait = new TimeSpan(0, 0, 10);

                // Waits at most 10 seconds in 100 ms steps, and only when a process was started.
                // If no process started, the thread may stay blocked waiting for a pipe
                // connection; a background thread, it does not keep the host alive.
                while (process != null && thread.IsAlive && (DateTime.Now - start) < wait)
                {
                    // core.exe process closed but the UpdateProgressBar thread did not exit yet. Wait 10 secs for
                    // it to close to prevent it from hanging around forever in case core.exe crashed, or something
                    // similar.
                    Thread.Sleep(100);
                }
            }

            if (progressBar != null)
                progressBar.Close();

            // corewrapper wrote log messages to this file.
            logMessage = File.ReadAllText(corewrapperLogFileName);

            // Cleanup the logged message.
            logMessage = logMessage.Replace("Started:", "");
            logMessage = logMessage.Replace("Finished:", "");
            logMessage = logMessage.Trim();

            if (logMessage.Length > 0)
            {
                problemLogged = true;
                if (window != null)
                {
                    var logWindow = new Window
                        {
                            Title = Resources.A_problem_occurred_when_creating_the_3D_PDF__Details_,
                            Content = new LogViewerControl(logMessage),
                            Height = 500,
                            Width = 700,
                            ResizeMode = ResizeMode.CanResizeWithGrip
                        };
                    // Owning the log window by Inventor's main frame keeps the modal window in
                    // front of Inventor.
                    new WindowInteropHelper(logWindow).Owner = new IntPtr(inventorApplication.MainFrameHWND);
                    logWindow.ShowDialog();
                }
            }

            // Corewrapper did not run: its log is empty, and the message of the failed start stands.
            if (process == null)
                logMessage = startMessage;

            if (table != null && cookie != 0)
            {
                try
                {
                    table.Revoke(cookie);
                }
                catch (Exception)
                {
                    // Ignore failures revoking the registration made above.
                }
            }

            // Both temp files are removed after the log has been read, and after the registration
            // has been revoked.
            File.Delete(corewrapperLogFileName);
            File.Delete(corewrapperRecipeFileName);

            return problemLogged;
        }

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(uint reserved, out IRunningObjectTable pprot);

        [DllImport("ole32.dll")]
        private static extern int CreateItemMoniker(
            [MarshalAs(UnmanagedType.LPWStr)] string lpszDelim,
            [MarshalAs(UnmanagedType.LPWStr)] string lpszItem, 
            out IMoniker ppmk);

        /// <summary>
        /// Shared between the publishing thread and the progress thread. The pipe name and progress
        /// bar are fixed at creation, while CoreProcess is set later by the publishing thread once
        /// the process has started.
        /// </summary>
        private class ProgressTaskData
        {
            private readonly ProgressBar progressBar;
            private readonly string progressPipe;

            public ProgressTaskData(ProgressBar progressBar, string progressPipe)
            {
                this.progressBar = progressBar;
                this.progressPipe = progressPipe;
            }

            public System.Diagnostics.Process CoreProcess { get; set; }

            public ProgressBar ProgressBar { get { return progressBar;} }

            public string ProgressPipe { get { return progressPipe; } }
        }

        /// <summary>
        /// Runs on the background thread. It serves the named pipe, waits for a client, then reads
        /// lines until the pipe closes or the core process exits.
        /// </summary>
        private void UpdateProgressBar(object o)
        {
            ProgressTaskData progressTaskData = (ProgressTaskData)o;
            var pipeName = progressTaskData.ProgressPipe;
            var progressBar = progressTaskData.ProgressBar;

            try
            {
                using (var stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut))
                {
                    // Blocks until a client opens the pipe. If no client ever connects, the thread
                    // stays here.
                    stream.WaitForConnection();

                    using (var sr = new StreamReader(stream))
                    {
                        while (progressTaskData.CoreProcess == null)
                            Thread.Sleep(10);

                        var process = progressTaskData.CoreProcess;

                        var progress = 0;

                        while (process != null && !process.HasExited)
                        {
                            var lineRead = sr.ReadLine();
                            if (lineRead == null)
                                break;

                            // A line shorter than three characters throws here and ends the loop
                            // through the catch. A prefix that does not parse leaves percent at 0,
                            // which leaves the bar where it is.
                            int.TryParse(lineRead.Substring(0, 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out var percent);

                            // Each line is a three-character percent followed by the message. For
                            // example, "045Meshing" gives percent 45 and the message "Meshing".
                            var output = lineRead.Substring(3);

                            if (output.IndexOf("Import", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                // In the release build, core.exe doesn't provide friendly messages about the
                                // preparing progress so we mask it.
                                output = Resources.Preparing_model___;
                            }

                            if (progressBar != null)
                            {
                                progressBar.Message = output;

                                // Each UpdateProgress call moves the 100-step bar by one. Going
                                // from 20 to 45 makes 25 calls, and a lower percent makes no call,
                                // so the bar never moves backwards.
                                while (progress < percent)
                                {
                                    progressBar.UpdateProgress();
                                    progress++;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Core.exe is still running and we want to close this window even if core.exe is
                // having communication problems (crashed).
                while (progressTaskData.CoreProcess == null)
                    Thread.Sleep(10);

                // Any failure while reading falls back to waiting for the core process to exit, so
                // the thread ends together with the process.
                var process = progressTaskData.CoreProcess;
                if (process != null)
                    process.WaitForExit();
            }
        }

        private System.Diagnostics.Process StartCoreProcess(string executablePath, string commandLineArguments, out string message)
        {
            // Stays null on success. Otherwise it holds the text shown to the user, which
            // RunCoreWrapper returns as the log message.
            message = null;
            if (!File.Exists(executablePath))
            {
                ShowUserInfoMessage(message = string.Format(Resources.It_appears_that_Selmevex_Core_is_missing_from_the_previously_installed_location___0____You_may_need_to_reinstall_Selmevex_Core_, executablePath));
                return null;
            }

            try
            {
                // The arguments are passed as one command-line string, so paths in it are quoted
                // by the caller.
                return System.Diagnostics.Process.Start(executablePath, commandLineArguments);
            }
            catch (Exception)
            {
                ShowUserInfoMessage(message = Resources.Unable_to_start_Selmevex_Core_);
            }

            return null;
        }

        private void ShowUserInfoMessage(string message)
        {
            MessageBox.Show(message);
        }
    }
}
