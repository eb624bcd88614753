using System.Collections.Generic;
using System.Xml.Serialization;

namespace JalbeMex.Dialogs.FileDialog.Pressetter
{
    // Sections of FileDialogSettings.xml (see FileDialogPresetter). Public, with parameterless
    // constructors, for XmlSerializer.

    public class DialogWindow
    {
        [XmlElement(ElementName = "Height")]
        public double Height { get; set; }

        [XmlElement(ElementName = "Width")]
        public double Width { get; set; }

        [XmlElement(ElementName = "Top")]
        public double Top { get; set; }

        [XmlElement(ElementName = "Left")]
        public double Left { get; set; }

        // FileDialogThemeMode
        [XmlElement(ElementName = "Theme")]
        public int Theme { get; set; }
    }

    public class BrowserTree
    {
        // FileDialogNavPaneContentType
        [XmlElement(ElementName = "DefaultTreeType")]
        public int DefaultTreeType { get; set; }

        /// <summary>
        /// This also holds a FileDialogNavPaneContentType as a number, so renumbering that enum
        /// changes what saved files mean.
        /// </summary>
        [XmlElement(ElementName = "LastUsedTreeType")]
        public int LastUsedTreeType { get; set; }
    }

    public class FileNameBox
    {
        [XmlElement(ElementName = "Width")]
        public double Width { get; set; }

        /// <summary>
        /// An element missing from the file leaves this empty list rather than null.
        /// </summary>
        [XmlArray("FileNameHistory")]
        [XmlArrayItem("FileName")]
        public List<string> FileNameHistory { get; set; } = new List<string>();
    }

    public class FileExtBox
    {
        [XmlElement(ElementName = "Width")]
        public double Width { get; set; }
    }

    public class RecentFolders
    {
        [XmlElement(ElementName = "MaxCount")]
        public int MaxCount { get; set; }

        [XmlArray("Items")]
        [XmlArrayItem("Folder")]
        public List<RecentFolder> Items { get; set; } = new List<RecentFolder>();

        public class RecentFolder
        {
            /// <summary>
            /// Attributes keep each folder to one element carrying both Path and Name.
            /// </summary>
            [XmlAttribute("Path")]
            public string Path { get; set; }

            [XmlAttribute("Name")]
            public string Name { get; set; }
        }
    }

    public class PreviewThumbnailPanel
    {
        /// <summary>
        /// Any width missing from the file reads as 0.
        /// </summary>
        [XmlElement(ElementName = "Width")]
        public double Width { get; set; }
    }
}
