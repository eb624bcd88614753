/*
 * Describes one design view entry for a bound list: its name, whether it is included, whether it
 * is a publish set, and its DesignViewTypeEnum type. Name, IsIncluded and IsPublishSet raise
 * PropertyChanged on every write, even when the value is unchanged, while Type raises nothing.
 */
using System;
using System.ComponentModel;
using Inventor;

namespace RalleVan
{
    /// <summary>
    /// Helper class to make it clear we are passing design views and not some other arbitrary object.
    /// </summary>
    public class ViewItem : INotifyPropertyChanged
    {
        private string name;
        private bool isIncluded;
        private bool isPublishSet;

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged([Localizable(false)] string propertyName)
        {
            // The handler is copied to a local before the null check, so a subscriber removed
            // between the check and the call cannot leave a null delegate being invoked.
            PropertyChangedEventHandler evt = PropertyChanged;

            if (evt != null)
                evt(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name 
        {
            get { return name; }
            set
            {
                name = value;
                FirePropertyChanged("Name");
            }
        }

        public bool IsIncluded 
        {
            get { return isIncluded; }
            set
            {
                isIncluded = value;
                FirePropertyChanged("IsIncluded");
            }
        }

        public bool IsPublishSet 
        {
            get { return isPublishSet; }
            set
            {
                isPublishSet = value;
                FirePropertyChanged("IsPublishSet");
            }
        }

        public DesignViewTypeEnum Type { get; set; }
    }
}
