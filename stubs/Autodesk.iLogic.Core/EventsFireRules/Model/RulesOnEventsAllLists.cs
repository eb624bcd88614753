// Stand-in for the rules engine's data behind the event-triggers dialog, written from the callers
// in part 003. The engine fills it before the dialog and reads the Modified lists after it.
using iLogic;

namespace Autodesk.iLogic.Core.EventsFireRules.Model
{
    /// <summary>
    /// Everything the dialog shows: the open document's list, the global lists, and the rules that
    /// can be put on events.
    /// </summary>
    public class RulesOnEventsAllLists
    {
        public RulesInDocumentSource RulesInDocumentSource { get; set; }

        public ExternalRulesSource ExternalRulesSource { get; set; }

        public DocumentAndWorkspacePaths DocumentAndWorkspacePaths { get; set; }

        public GlobalRulesOnEvents GlobalRules { get; set; }

        public FilePermissionStatus FilePermissionStatus { get; set; }

        public RulesOnEventsInDocument InDocumentRuleList { get; set; }

        public InventorDocumentTypes DocumentType { get; set; }

        /// <summary>
        /// Set by the dialog only when the global lists were edited.
        /// </summary>
        public GlobalRulesOnEvents ModifiedGlobalRules { get; set; }

        /// <summary>
        /// Set by the dialog only when the document's list was edited.
        /// </summary>
        public RulesOnEventsInDocument ModifiedInDocumentRules { get; set; }
    }

    /// <summary>
    /// The rules stored in the document, offered for putting on events. No member is read here.
    /// </summary>
    public class RulesInDocumentSource
    {
    }

    /// <summary>
    /// The rule files of the external rules folders, offered for putting on events. No member is
    /// read here.
    /// </summary>
    public class ExternalRulesSource
    {
    }

    /// <summary>
    /// Whether the file of global rules can be written, and who holds its lock.
    /// </summary>
    public class FilePermissionStatus
    {
        public FilePermissionStatus(string filePath, bool haveWritePermission, LockHolder lockHolder)
        {
            FilePath = filePath;
            HaveWritePermission = haveWritePermission;
            LockHolder = lockHolder;
        }

        public string FilePath { get; }

        public bool HaveWritePermission { get; }

        /// <summary>
        /// Null when the file is not locked by another user.
        /// </summary>
        public LockHolder LockHolder { get; }

        /// <summary>
        /// No external rules folder is set, so the file has no path.
        /// </summary>
        public bool PathIsUndefined
        {
            get { return string.IsNullOrEmpty(FilePath); }
        }
    }

    public class LockHolder
    {
        public LockHolder(string userName, string machineName)
        {
            UserName = userName;
            MachineName = machineName;
        }

        public string UserName { get; }

        public string MachineName { get; }
    }
}
