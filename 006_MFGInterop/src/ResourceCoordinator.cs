/*
 * Looks up per-workspace text, icons and images from the assembly's resources, keyed by a suffix
 * taken from a FusionWorkspace value. The constructor strips a leading "e" from the enum name
 * once, and every member then builds its key from that stored suffix. Most lookups fall back to a
 * fixed literal or a default resource when the key is missing. The welcome image is loaded from
 * pack URIs instead, trying two workspace-specific files before a shared default.
 */
using MFGInterop.Extensions;
using MFGInterop.Properties;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace MFGInterop
{
    sealed class ResourceCoordinator
    {
        /// <summary>
        /// The workspace name with any leading "e" removed. It is set once in the constructor and
        /// is the only state any lookup uses.
        /// </summary>
        private readonly string _fusionString;

        public ResourceCoordinator(FusionWorkspace workspace)
        {
            string fusionStringFromWorkspace = workspace.ToString();
            // The check ignores case, so a name starting with "E" also loses its first letter.
            if (fusionStringFromWorkspace.StartsWith("e", StringComparison.OrdinalIgnoreCase))
            {
                // remove 'e' prefix from workspaces e.g. eDesign -> Design
                fusionStringFromWorkspace = fusionStringFromWorkspace.Substring(1);
            }

            _fusionString = fusionStringFromWorkspace;
        }
        public override string ToString()
        {
            return _fusionString;
        }

        /// <summary>
        /// ResourceManager.GetString returns null for a missing key, so the ?? supplies a literal
        /// placeholder instead of null.
        /// </summary>
        public string BrowserNodeLabelSuffix => Resources.ResourceManager.GetString("BrowserNodeLabelSuffix_" + _fusionString)
                                             ?? "BrowserNodeLabelSuffix";

        public string ButtonDisplayName => Resources.ResourceManager.GetString("RibbonBtn_DisplayName_" + _fusionString)
                                          ?? "BtnDisplayName";

        public Icon ButtonIcon(bool lightTheme)
        {
            // A missing resource gives null, while a resource of another type makes the cast
            // throw.
            return lightTheme ? (Icon)Resources.ResourceManager.GetObject($"{_fusionString}_Light")
                              : (Icon)Resources.ResourceManager.GetObject($"{_fusionString}_Dark");
        }
        public Icon ButtonSmallIcon(bool lightTheme)
        {
            return lightTheme ? (Icon)Resources.ResourceManager.GetObject($"{_fusionString}_Light_Small")
                              : (Icon)Resources.ResourceManager.GetObject($"{_fusionString}_Dark_Small");
        }

        public string ButtonTooltipCaption => Resources.ResourceManager.GetString($"RibbonBtn_Title_{_fusionString}")
                                  ?? "TooltipTitle";
        public string ButtonTooltipBody => Resources.ResourceManager.GetString($"RibbonBtn_Desc_{_fusionString}")
                                  ?? "TooltipDescription";
        public string ButtonTooltipExtraBody => Resources.ResourceManager.GetString($"RibbonBtn_ExtDesc_{_fusionString}")
                                  ?? "TooltipExtDescription";
        /// <summary>
        /// "as" turns a missing or non-Bitmap resource into null, so the DesignModeling tooltip
        /// bitmap is used instead.
        /// </summary>
        public Bitmap ButtonTooltipBitmap => Resources.ResourceManager.GetObject($"RibbonTooltip_{_fusionString}") as Bitmap
                                  ?? Resources.RibbonTooltip_DesignModeling;

        /// <summary>
        /// This has no fallback, so it is null when the workspace has no WelcomeTitle_ entry.
        /// </summary>
        public string WelcomePaneTitle => Resources.ResourceManager.GetString($"WelcomeTitle_{_fusionString}");

        [SuppressMessage("Interoperability", "CA1416", Justification = "Must support .Net Framework 4.7.2 (plus Windows) and .Net 8 (multi-platform)")]
        public BitmapImage WelcomePaneImage
        {
            get
            {
                const string firstAttempt = "pack://application:,,,/MFGInterop;component/Resources/Images/INV_WelcomeImage_";
                const string secondAttempt = "pack://application:,,,/MFGInterop;component/Resources/Images/INV_Tooltip_";
                const string fallback = "pack://application:,,,/MFGInterop;component/Resources/Images/WelcomeImage.png";
                try
                {
                    // The tries are nested. If INV_WelcomeImage_<name>.png fails to load,
                    // INV_Tooltip_<name>.png is tried next, and if that also throws, the outer
                    // catch loads WelcomeImage.png.
                    try
                    {
                        return new BitmapImage(new Uri($"{firstAttempt}{_fusionString}.png"));
                    }
                    catch
                    {
                        // no big deal - use tooltip
                        return new BitmapImage(new Uri($"{secondAttempt}{_fusionString}.png"));
                    }
                }
                catch
                {
                    return new BitmapImage(new Uri(fallback));
                }
            }
        }

        public string WelcomePaneHelpLink => GetString("WelcomeHelpLink");

        /// <summary>
        /// Lookups run in three levels. For stem "WelcomeHelpLink" and workspace Design it tries
        /// "WelcomeHelpLink_Design", then "WelcomeHelpLink", then returns the stem text itself, so
        /// the result is never null.
        /// </summary>
        private string GetString(string stem) => Resources.ResourceManager.GetString($"{stem}_{_fusionString}")
                                              ?? Resources.ResourceManager.GetString(stem)
                                              ?? stem;
    }
}
