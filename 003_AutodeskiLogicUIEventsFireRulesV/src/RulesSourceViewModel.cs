using Autodesk.iLogic.Core.EventsFireRules.Model;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    /// <summary>
    /// The rules that can be put on events, shared by every list of the dialog.
    /// </summary>
    internal class RulesSourceViewModel
    {
        internal RulesSourceViewModel(RulesInDocumentSourceViewModel rulesInDocument,
            ExternalRulesSourceViewModel externalRules, DocumentAndWorkspacePaths documentAndWorkspacePaths)
        {
            RulesInDocument = rulesInDocument;
            ExternalRules = externalRules;
            DocumentAndWorkspacePaths = documentAndWorkspacePaths;
        }

        public RulesInDocumentSourceViewModel RulesInDocument { get; }

        public ExternalRulesSourceViewModel ExternalRules { get; }

        /// <summary>
        /// Rule files dropped on an event get their paths relative to these folders.
        /// </summary>
        public DocumentAndWorkspacePaths DocumentAndWorkspacePaths { get; }
    }
}
