// Stand-in for the CAD host, as part 005 (the style library manager) reaches it out of process:
// the apprentice server (English, 1033; the host's help manager, which names the topic on standard
// error; the locks of style libraries, held in this process), the server object and its styles
// manager, and the application that migrates a style library when created by its ProgID.
// The collections the host knows (internal name, file name, version) are the files of its current
// style library, here the template library beside the program, "_NewStylesLibrary": one file per
// collection, whose root element is the internal name and carries the Version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace Inventor.InMemory
{
    public partial class ApprenticeServerComponent : Inventor.ApprenticeServerComponent
    {
        private static readonly HashSet<string> lockedLibraries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public int Locale => 1033;
        public Inventor.HelpManager HelpManager { get; } = new HelpManager();

        public bool _GetStylesLibraryLockStatus(string LibraryPath) => lockedLibraries.Contains(LibraryPath);

        public void _SetStylesLibraryLockStatus(string LibraryPath, bool Locked)
        {
            if (Locked)
                lockedLibraries.Add(LibraryPath);
            else
                lockedLibraries.Remove(LibraryPath);
        }
    }

    public partial class InventorServerObject : Inventor.InventorServerObject
    {
        public Inventor.StylesManager StylesManager { get; } = new StylesManager(InMemory.StylesManager.HostLibraryPath);

        /// <summary>Called by the stand-in InventorServerLoader library: the server's IUnknown.</summary>
        public static IntPtr StartOutOfProc() => Marshal.GetIUnknownForObject(new InventorServerObject());
    }

    public partial class StylesManager : Inventor.StylesManager
    {
        internal static readonly string HostLibraryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "_NewStylesLibrary");

        private readonly string[] files;

        public StylesManager(string libraryPath)
        {
            files = Directory.Exists(libraryPath) ? Directory.GetFiles(libraryPath, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public void GetStyleLibraryCount(out int Count) => Count = files.Length;

        /// <summary>Index is 1-based.</summary>
        public void GetStyleLibraryMetaInfo(int Index, out string InternalName, out string FileName, out int Version)
        {
            FileName = Path.GetFileName(files[Index - 1]);
            GetStyleLibraryInfo(files[Index - 1], out InternalName, out Version);
        }

        public void GetStyleLibraryInfo(string FullFileName, out string InternalName, out int Version)
        {
            using (XmlReader reader = XmlReader.Create(FullFileName))
            {
                reader.MoveToContent();
                InternalName = reader.LocalName;
                Version = int.Parse(reader.GetAttribute("Version") ?? "0");
            }
        }

        /// <summary>
        /// Brings each collection file of the library that the host knows to the host's version.
        /// Counts the files at that version afterwards; the others are listed in the result, one a
        /// line, the lines joined with a literal "\n".
        /// </summary>
        internal void Migrate(string libraryPath, out string result, out int migrated)
        {
            var notMigrated = new List<string>();
            migrated = 0;
            foreach (string file in files)
            {
                GetStyleLibraryInfo(file, out string internalName, out int version);
                string path = Path.Combine(libraryPath, Path.GetFileName(file));
                var xml = new XmlDocument();
                xml.Load(path);
                int.TryParse(xml.DocumentElement.GetAttribute("Version"), out int libraryVersion);
                if (xml.DocumentElement.Name != internalName || libraryVersion > version)
                {
                    notMigrated.Add(path);
                    continue;
                }
                if (libraryVersion < version)
                {
                    xml.DocumentElement.SetAttribute("Version", version.ToString());
                    xml.Save(path);
                }
                migrated++;
            }
            result = string.Join("\\n", notMigrated);
        }
    }

    [ProgId("Inventor.Application")]
    public partial class Application
    {
        public bool Ready => true;
        public bool SilentOperation { get; set; }
        public bool Visible { get; set; } = true;

        public void _MigrateStylesLibrary(string LibraryPath, out string Result, out int NumLibraries) =>
            new StylesManager(StylesManager.HostLibraryPath).Migrate(LibraryPath, out Result, out NumLibraries);
    }
}
