/*
 * Keeps a most-recently-used list of up to ten file paths, oldest first and latest last. The list
 * is read from and written to a compact XML string with an MRU root and one Item element per path.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RalleVan
{
    public class RecentlyUsedFiles
    {
        private const string DocRootName = "MRU";
        private const string ItemName = "Item";
        private readonly List<string> files = new List<string>();

        public int Count 
        {
            get { return files.Count; }
        }

        public string LatestUsedFile
        {
            get { return Count == 0 ? null : files[Count - 1]; }
            set
            {
                // An existing entry moves to the end instead of being duplicated. On an eleventh
                // distinct path the oldest one, at index 0, is dropped.
                if (files.Contains(value))
                {
                    files.Remove(value);
                }
                
                files.Add(value);

                while (Count > 10)
                    files.RemoveAt(0);
            }
        }

        public BindingList<string> GetList()
        {
            return new BindingList<string>(files);
        }

        public string Serialize()
        {
            var root = new XElement(DocRootName);
            files.ForEach(file => root.Add(new XElement(ItemName, file)));
            var document = new XDocument(root);
            return document.ToString(SaveOptions.DisableFormatting);
        }

        public void Load(string serialized)
        {
            files.Clear();

            // Null or empty input leaves the list empty. Non-Item children of the root are
            // skipped.
            if (string.IsNullOrEmpty(serialized))
                return;

            var document = XDocument.Load(new StringReader(serialized));
            var root = document.Root;
            files.AddRange(root.Elements().Where(element => element.Name == ItemName).Select(element => element.Value));
        }
    }
}
