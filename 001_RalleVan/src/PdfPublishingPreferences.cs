/*
 * Keeps user preferences for PDF publishing and STEP export as per-user application settings. Each
 * property reads and writes the ApplicationSettingsBase indexer under a key equal to its own name,
 * and casts the stored object back to the declared type. When no stored value exists, the string
 * in DefaultSettingValueAttribute is converted to that type. Changes stay in memory until Save is
 * called on the instance. The Category attribute groups all these properties under one heading
 * when they are shown in a PropertyGrid.
 */
namespace RalleVan
{
    using Inventor;

        /// <summary>
        /// Loading, defaults and persistence all come from the ApplicationSettingsBase base class.
        /// A new setting needs a property with a UserScopedSetting attribute and an indexer key
        /// that matches the property name exactly. A key with no matching property throws
        /// SettingsPropertyNotFoundException at runtime.
        /// </summary>
        public class PdfPublishingPreferences : System.Configuration.ApplicationSettingsBase
        {

            /// <summary>
            /// User scope gives each Windows user a separate value that running code may change and
            /// save. An application-scoped setting would be read-only at runtime.
            /// </summary>
            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("True")]
            [System.ComponentModel.Category("PDF Publishing")]
            public bool IsExportScopeLimitedToVisibleEntities
            {
                get
                {
                    // The unboxing cast works because the base class already holds the value as
                    // the property's type. The default text "True" is converted to a bool before
                    // the first read.
                    return ((bool)(this["IsExportScopeLimitedToVisibleEntities"]));
                }
                set
                {
                    // Assigning only changes the value in memory. It is written to the user
                    // configuration file when Save runs, and is lost if Save is never called.
                    this["IsExportScopeLimitedToVisibleEntities"] = value;
                }
            }

            /// <summary>
            /// Quality is resolved through the Inventor namespace import. The default "Medium" is
            /// parsed by enum member name, so renaming or removing that member would make the
            /// default fail to convert.
            /// </summary>
            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("Medium")]
            [System.ComponentModel.Category("PDF Publishing")]
            public Quality ExportVisualizationMeshQuality
            {
                get
                {
                    return ((Quality)(this["ExportVisualizationMeshQuality"]));
                }
                set
                {
                    this["ExportVisualizationMeshQuality"] = value;
                }
            }


            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("False")]
            [System.ComponentModel.Category("PDF Publishing")]
            public bool AttachStepFileToPdf
            {
                get
                {
                    return ((bool)(this["AttachStepFileToPdf"]));
                }
                set
                {
                    this["AttachStepFileToPdf"] = value;
                }
            }

            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("True")]
            [System.ComponentModel.Category("PDF Publishing")]
            public bool OpenPdfAutomatically
            {
                get
                {
                    return ((bool)(this["OpenPdfAutomatically"]));
                }
                set
                {
                    this["OpenPdfAutomatically"] = value;
                }
            }

            /// <summary>
            /// With an empty default, the getter returns an empty string rather than a path until
            /// one is assigned. Callers need to check for an empty value before treating it as a
            /// file.
            /// </summary>
            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("")]
            [System.ComponentModel.Category("PDF Publishing")]
            public string TemplateFile
            {
                get
                {
                    return ((string)(this["TemplateFile"]));
                }
                set
                {
                    this["TemplateFile"] = value;
                }
            }


            /// <summary>
            /// The value is stored as a plain int rather than an enum, so any integer is accepted.
            /// The default 5 passes through unchanged, and this class does no range check.
            /// </summary>
            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("5")]
            [System.ComponentModel.Category("PDF Publishing")]
            public int StepExportApplicationProtocolType
            {
                get
                {
                    return ((int)(this["StepExportApplicationProtocolType"]));
                }
                set
                {
                    this["StepExportApplicationProtocolType"] = value;
                }
            }


            /// <summary>
            /// This setting and the three string settings after it default to empty. They are
            /// returned exactly as stored, and this class neither trims nor validates them.
            /// </summary>
            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("")]
            [System.ComponentModel.Category("PDF Publishing")]
            public string StepExportAuthor
            {
                get
                {
                    return ((string)(this["StepExportAuthor"]));
                }
                set
                {
                    this["StepExportAuthor"] = value;
                }
            }


            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("")]
            [System.ComponentModel.Category("PDF Publishing")]
            public string StepExportAuthorization
            {
                get
                {
                    return ((string)(this["StepExportAuthorization"]));
                }
                set
                {
                    this["StepExportAuthorization"] = value;
                }
            }

            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("")]
            [System.ComponentModel.Category("PDF Publishing")]
            public string StepExportDescription
            {
                get
                {
                    return ((string)(this["StepExportDescription"]));
                }
                set
                {
                    this["StepExportDescription"] = value;
                }
            }

            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("")]
            [System.ComponentModel.Category("PDF Publishing")]
            public string StepExportOrganization
            {
                get
                {
                    return ((string)(this["StepExportOrganization"]));
                }
                set
                {
                    this["StepExportOrganization"] = value;
                }
            }

            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("True")]
            [System.ComponentModel.Category("PDF Publishing")]
            public bool StepExportIncludeSketches
            {
                get
                {
                    return ((bool)(this["StepExportIncludeSketches"]));
                }
                set
                {
                    this["StepExportIncludeSketches"] = value;
                }
            }

            /// <summary>
            /// The default text 0.001 is converted to a double. No lower bound is enforced here, so
            /// a zero or negative value that is stored reaches callers unchanged.
            /// </summary>
            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("0.001")]
            [System.ComponentModel.Category("PDF Publishing")]
            public double StepExportExportFitTolerance
            {
                get
                {
                    return ((double)(this["StepExportExportFitTolerance"]));
                }
                set
                {
                    this["StepExportExportFitTolerance"] = value;
                }
            }


            /// <summary>
            /// The value is held as a single string setting and passed through untouched. Any
            /// splitting into separate entries, or any limit on their count, is left to the code
            /// that reads and writes it.
            /// </summary>
            [System.Configuration.UserScopedSettingAttribute()]
            [System.Configuration.DefaultSettingValueAttribute("")]
            [System.ComponentModel.Category("PDF Publishing")]
            public string RecentTemplateFiles
            {
                get
                {
                    return ((string)(this["RecentTemplateFiles"]));
                }
                set
                {
                    this["RecentTemplateFiles"] = value;
                }
            }

        }


}
