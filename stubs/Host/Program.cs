// Stand-in for the CAD host program: it creates the in-memory application (stubs/Inventor),
// writes the user's "Current Version" key with the version it reports, loads one add-in,
// activates it, runs the steps given on the command line in order, and deactivates the add-in at
// the end.
//
//   Host.exe [STEP]... ADDIN.dll [STEP]...
//
// Steps before the add-in run before its Activate, the others after it:
//   --open FILE            open a document file (the stand-in's JSON) and make it the active one
//   --execute NAME         run the command of the control definition NAME (its OnExecute)
//   --edit-sketch NAME     edit the active part's sketch NAME (the host enters the sketch environment)
//   --reset-command-bars   raise OnResetCommandBars with every command bar
//   --reset-environments   raise OnResetEnvironments with every environment
//   --wait                 wait until the application's Quit is called
//   --idle SECONDS         run the host's message loop that long, so that what an add-in hands to
//                          the user-interface thread runs (needs a display: xvfb-run)
// After Activate, after each step and after Deactivate the host lists what is on its menus,
// command bars and environments. It writes that to standard error: standard input and output
// stay free for an add-in that talks through them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Inventor;
using Application = Inventor.InMemory.Application;

namespace Host
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var addInIndex = Array.FindIndex(args, arg => !arg.StartsWith("--") && (arg.EndsWith(".dll") || arg.EndsWith(".exe")));
            if (addInIndex < 0)
            {
                Console.Error.WriteLine("usage: Host.exe [STEP]... ADDIN.dll [STEP]...   (steps: --open FILE, --execute NAME, --edit-sketch NAME, --reset-command-bars, --reset-environments, --wait, --idle SECONDS)");
                return 2;
            }

            var application = new Application();
            // the version under which the host keeps the user's settings, as its install writes it
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Autodesk\Inventor\Current Version"))
                key.SetValue("RegistryVersion", $"{application.SoftwareVersion.Major}.{application.SoftwareVersion.Minor}");
            RunSteps(application, args.Take(addInIndex).ToArray());

            var server = CreateAddInServer(Path.GetFullPath(args[addInIndex]));
            server.Activate(new Inventor.InMemory.ApplicationAddInSite(application), true);
            try
            {
                Report(application, "after Activate");
                RunSteps(application, args.Skip(addInIndex + 1).ToArray());
            }
            finally
            {
                server.Deactivate();
                Report(application, "after Deactivate");
            }
            return 0;
        }

        /// <summary>Loads the add-in and creates its one class that implements ApplicationAddInServer.</summary>
        private static ApplicationAddInServer CreateAddInServer(string path)
        {
            // what the add-in names by its assembly name at run time (a resource reader) is found beside it
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var file = Path.Combine(Path.GetDirectoryName(path), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(path).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(type => type != null).ToArray();
            }
            var serverType = types.Single(IsAddInServer);
            return (ApplicationAddInServer)Activator.CreateInstance(serverType);
        }

        private static bool IsAddInServer(Type type)
        {
            try
            {
                return typeof(ApplicationAddInServer).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                // A type that needs what this runtime lacks (WPF) is not the server.
                return false;
            }
        }

        private static void RunSteps(Application application, string[] steps)
        {
            var userInterfaceManager = (Inventor.InMemory.UserInterfaceManager)application.UserInterfaceManager;
            for (var i = 0; i < steps.Length; i++)
            {
                var step = steps[i];
                var label = step;
                switch (step)
                {
                    case "--open":
                        application.Documents.Open(steps[++i]);
                        label += " " + steps[i];
                        break;
                    case "--execute":
                        ((Inventor.InMemory.ButtonDefinition)application.CommandManager.ControlDefinitions[steps[++i]]).Execute();
                        label += " " + steps[i];
                        break;
                    case "--edit-sketch":
                        ((PartDocument)application.ActiveDocument).ComponentDefinition.Sketches[steps[++i]].Edit();
                        label += " " + steps[i];
                        break;
                    case "--reset-command-bars":
                        userInterfaceManager.ResetCommandBars();
                        break;
                    case "--reset-environments":
                        userInterfaceManager.ResetEnvironments();
                        break;
                    case "--wait":
                        application.WaitForQuit();
                        break;
                    case "--idle":
                        Idle(int.Parse(steps[++i]));
                        label += " " + steps[i];
                        break;
                    default:
                        throw new ArgumentException($"Unknown step '{step}'.");
                }
                Report(application, "after " + label);
            }
        }

        private static void Idle(int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private static void Report(Application application, string when)
        {
            var userInterfaceManager = (Inventor.InMemory.UserInterfaceManager)application.UserInterfaceManager;
            Console.Error.WriteLine($"[host] {when}: {application.ActiveDocument?.FullFileName ?? "no document"}");
            Console.Error.WriteLine("  File menu:");
            WriteControls(userInterfaceManager.FileBrowserControls, "    ");
            foreach (Inventor.InMemory.CommandBar bar in userInterfaceManager.CommandBars)
            {
                Console.Error.WriteLine($"  Command bar {bar.InternalName}:");
                WriteControls(bar.Controls, "    ");
            }
            foreach (Inventor.InMemory.Ribbon ribbon in userInterfaceManager.Ribbons)
            {
                foreach (Inventor.InMemory.RibbonTab tab in ribbon.RibbonTabs)
                {
                    Console.Error.WriteLine($"  Ribbon {ribbon.InternalName}, tab {tab.InternalName} \"{tab.DisplayName}\"");
                    foreach (Inventor.InMemory.RibbonPanel panel in tab.RibbonPanels)
                    {
                        Console.Error.WriteLine($"    Panel {panel.InternalName} \"{panel.DisplayName}\"");
                        WriteControls(panel.CommandControls, "      ");
                        WriteControls(panel.SlideoutControls, "      (slide-out) ");
                    }
                }
            }
            foreach (Inventor.InMemory.Environment environment in userInterfaceManager.Environments)
            {
                var bars = environment.PanelBar.CommandBarList.Cast<CommandBar>().Select(bar => bar.InternalName).ToList();
                if (bars.Count > 0)
                    Console.Error.WriteLine($"  Environment {environment.InternalName}: {string.Join(", ", bars)}");
            }
        }

        private static void WriteControls(Inventor.InMemory.CommandControls controls, string indent)
        {
            foreach (Inventor.InMemory.CommandControl control in controls)
            {
                var keyTip = control.KeyTip == null ? "" : $" (KeyTip {control.KeyTip})";
                Console.Error.WriteLine($"{indent}{control.InternalName} \"{control.DisplayName}\"{keyTip}");
                WriteControls(control.ChildControls, indent + "  ");
            }
        }
    }
}
