namespace RalleVan
{
    public static class ReservedWords
    {
        /// <summary>
        /// The template placeholder name is compared as written, so changing this text breaks every
        /// template that uses it.
        /// </summary>
        public const string Pdf3DAndTemplateContentFile = "PDF Template Placeholder";
    }

    public enum PdfSectionId
    {
        /// <summary>
        /// Keep None first so that it stays the default value (zero) of the enum.
        /// </summary>
        None, // Used when we have no additional exported sections, like when we just want drawing and not the content
        TitleBlock,
        Template,
        BomTables,
        Objects,
        ExternalContent
    }

    public static class HelpIds
    {
        public const string Namespace = "Selmevex";
        public const int IDD_SELMEVEX_PUBLISH_PDF_DIALOG = 1;
        public const string IDD_SELMEVEX_PUBLISH_PDF_DIALOG_Name = "IDD_SELMEVEX_PUBLISH_PDF_DIALOG";
    }

    public enum Quality
    {
        Low,
        Medium,
        High,
    }

    public enum PdfLengthUnit
    {
        Millimeter,
        Centimeter,
        Meter,
        Kilometer,
        Inch,
        Foot,
        Mile,
    }
}
