/*
 * Holds a section's identifier and name plus two switches, Embed and Attach, for a bound view.
 * Changes to either switch raise PropertyChanged so the view can refresh. A section is marked
 * special only when created through the two-argument constructor, which starts it with Attach off
 * and Embed on.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace RalleVan
{
    public class SectionDetails : INotifyPropertyChanged
    {
        private readonly bool isSpecial;
        private readonly string name;
        private readonly PdfSectionId sectionId;
        private bool attach;
        private bool embed;

        public SectionDetails(PdfSectionId sectionId, string name)
            : this(sectionId, name, false, true)
        {
            // This runs after the chained constructor has set isSpecial to false, so this
            // assignment wins. Reversing the order would leave two-argument sections not special.
            this.isSpecial = true;
        }

        public SectionDetails(PdfSectionId sectionId, string name, bool attach, bool embed)
        {
            this.sectionId = sectionId;
            this.name = name;
            this.attach = attach;
            this.embed = embed;
            this.isSpecial = false;
        }

        public PdfSectionId SectionId
        {
            get { return sectionId; }
        }

        public bool IsSpecial
        {
            get { return isSpecial; }
        }

        public string Name
        {
            get { return name; }
        }

        public bool Embed
        {
            get { return embed; }

            set
            {
                // Returning early when the value is unchanged stops PropertyChanged from firing on
                // no-op writes. For example, setting true while it is already true raises nothing.
                if (embed == value)
                    return;

                embed = value;
                FirePropertyChanged("Embed");
            }
        }

        public bool Attach
        {
            get { return attach; }

            set
            {
                if (attach == value)
                    return;

                attach = value;
                FirePropertyChanged("Attach");
            }
        }

        public List<string> FileNames { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged([Localizable(false)] string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
