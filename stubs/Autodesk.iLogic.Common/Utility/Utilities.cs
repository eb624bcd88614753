// Stand-in for the rules add-in's shared utilities (namespace Autodesk.iLogic.Common.Utility), as
// part 002 calls them: the fonts installed on the machine, the host's help, and the kind of a
// document, which the stand-in host tells only by the extension of the document's file.
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using Inventor;

namespace Autodesk.iLogic.Common.Utility
{
    public static class WindowsAPIs
    {
        /// <summary>The names of the installed font families.</summary>
        public static List<string> GetInstalledFonts()
        {
            using (var fonts = new InstalledFontCollection())
            {
                return fonts.Families.Select(f => f.Name).ToList();
            }
        }
    }

    public static class HelpUtility
    {
        /// <summary>Shows the topic in the given help file; with none, in the host's own help.</summary>
        public static void ShowHelpTopic(HelpManager helpManager, string topic, string helpFile)
        {
            helpManager.DisplayHelpTopic(helpFile ?? string.Empty, topic);
        }
    }

    public static class DocumentUtils
    {
        /// <summary>1 part, 2 assembly, 3 drawing, 4 presentation; 5 for any other file.</summary>
        public static int ExtendedDocumentType(Document document)
        {
            switch (Path.GetExtension(document.FullFileName ?? string.Empty).ToLowerInvariant())
            {
                case ".ipt":
                    return 1;
                case ".iam":
                    return 2;
                case ".idw":
                case ".dwg":
                    return 3;
                case ".ipn":
                    return 4;
                default:
                    return 5;
            }
        }
    }
}
