using System;
using System.Windows.Input;
using System.ComponentModel;

namespace RalleVan
{
    /// <summary>
    /// Class that provides the viewmodel functionality for the STEP
    /// export options.
    /// </summary>
    public class StepOptionsViewModel : INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Constructs an instance.
        public StepOptionsViewModel()
        {
        }

        // Constructs an instance from PdfPublishingPreferences.
        public StepOptionsViewModel(PdfPublishingPreferences preferences)
        {
            // No handler can be attached yet, so these setter notifications reach no listener.
            ApplicationProtocolType = preferences.StepExportApplicationProtocolType;
            Author = preferences.StepExportAuthor;
            Authorization = preferences.StepExportAuthorization;
            Description = preferences.StepExportDescription;
            Organization = preferences.StepExportOrganization;
            IncludeSketches = preferences.StepExportIncludeSketches;
            ExportFitTolerance = preferences.StepExportExportFitTolerance;
        }

        /// <summary>
        /// Method to set the options into the publishing preferences.
        /// </summary>
        public void SetPreferences(PdfPublishingPreferences preferences)
        {
            // This mirrors the preferences constructor; a new option must be added to both so that
            // it round-trips.
            preferences.StepExportApplicationProtocolType = ApplicationProtocolType;
            preferences.StepExportAuthor = Author;
            preferences.StepExportAuthorization = Authorization;
            preferences.StepExportDescription = Description;
            preferences.StepExportOrganization = Organization;
            preferences.StepExportIncludeSketches = IncludeSketches;
            preferences.StepExportExportFitTolerance = ExportFitTolerance;
        }

        /// <summary>
        /// Property to get/set the Application Protocol Type.
        /// </summary>
        public int ApplicationProtocolType
        {
            get { return applicationProtocolType; }
            set
            {
                // Unlike SectionDetails, these setters raise PropertyChanged even when the value
                // is unchanged.
                applicationProtocolType = value;
                FirePropertyChanged("ApplicationProtocolType");
            }
        }

        /// <summary>
        /// Property to get/set the author.
        /// </summary>
        public string Author 
        { 
            get { return author; }
            set
            {
                author = value;
                FirePropertyChanged("Author");
            } 
        }

        /// <summary>
        /// Property to get/set the Authorization.
        /// </summary>
        public string Authorization
        { 
            get { return authorization; }
            set
            {
                authorization = value;
                FirePropertyChanged("Authorization");
            } 
        }

        /// <summary>
        /// Property to get/set the Description.
        /// </summary>
        public string Description
        { 
            get { return description; }
            set
            {
                description = value;
                FirePropertyChanged("Description");
            } 
        }

        /// <summary>
        /// Property to get/set the Organization.
        /// </summary>
        public string Organization
        { 
            get { return organization; }
            set
            {
                organization = value;
                FirePropertyChanged("Organization");
            } 
        }

        /// <summary>
        /// Property to get/set the IncludeSketches.
        /// </summary>
        public bool IncludeSketches
        { 
            get { return includeSketches; }
            set
            {
                includeSketches = value;
                FirePropertyChanged("IncludeSketches");
            } 
        }

        /// <summary>
        /// Property to get/set the ExportFitTolerance.
        /// </summary>
        public double ExportFitTolerance
        { 
            get { return exportFitTolerance; }
            set
            {
                exportFitTolerance = value;
                FirePropertyChanged("ExportFitTolerance");
            } 
        }

        /// <summary>
        /// The command that gets executed when the OK button is pressed.
        /// </summary>
        public ICommand OkCommand { get; set; }

        // Method that fires the property changed event for the property.
        private void FirePropertyChanged([Localizable(false)] string propertyName)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot cause a NullReferenceException.
            System.ComponentModel.PropertyChangedEventHandler evt = PropertyChanged;

            if (evt != null)
                evt(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These initializers run before either constructor body. The parameterless constructor
        /// keeps them as defaults, and the preferences constructor overwrites every one.
        /// </summary>
        int applicationProtocolType = 5;
        string author = "";
        string authorization = "";
        string description = "";
        string organization = "";
        bool includeSketches = true;
        double exportFitTolerance = 0.001;
    }
}
