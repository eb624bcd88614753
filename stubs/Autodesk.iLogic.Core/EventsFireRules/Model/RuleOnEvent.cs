// Stand-in for the rules engine's model of rules put on events, written from the callers in part 003.
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.iLogic.Core.EventsFireRules.Model
{
    /// <summary>
    /// A rule stored in the document.
    /// </summary>
    public class RuleInDocument
    {
        public RuleInDocument(string name, bool isCodeblocks)
        {
            Name = name;
            IsCodeblocks = isCodeblocks;
        }

        public string Name { get; }

        public bool IsCodeblocks { get; }
    }

    /// <summary>
    /// The folders that rule file paths are kept relative to: the document's and the workspace's.
    /// </summary>
    public class DocumentAndWorkspacePaths
    {
        private readonly string[] folders;

        public DocumentAndWorkspacePaths(string documentFolder, string workspaceFolder)
        {
            folders = new[] { documentFolder, workspaceFolder };
        }

        /// <summary>
        /// The path relative to the first of the folders that holds it, else the path as given.
        /// </summary>
        internal string MakeRelative(string filePath)
        {
            foreach (var folder in folders)
            {
                if (string.IsNullOrEmpty(folder))
                    continue;

                var trimmed = folder.TrimEnd('\\', '/');
                if (filePath.Length > trimmed.Length + 1
                    && filePath.StartsWith(trimmed, StringComparison.OrdinalIgnoreCase)
                    && (filePath[trimmed.Length] == '\\' || filePath[trimmed.Length] == '/'))
                    return filePath.Substring(trimmed.Length + 1);
            }
            return filePath;
        }
    }

    /// <summary>
    /// One rule run by an event: a rule in the document or a rule file.
    /// </summary>
    public class RuleOnEvent
    {
        public RuleOnEvent(RuleInDocument rule)
        {
            RuleName = rule.Name;
            DisplayName = rule.Name;
            IsCodeblocks = rule.IsCodeblocks;
        }

        /// <summary>
        /// A rule file is named by its path, relative where the paths allow, and shown by its file name.
        /// </summary>
        public RuleOnEvent(string filePath, DocumentAndWorkspacePaths documentAndWorkspacePaths)
        {
            RuleName = documentAndWorkspacePaths.MakeRelative(filePath);
            DisplayName = Path.GetFileName(filePath);
        }

        public string RuleName { get; }

        public string DisplayName { get; }

        public bool IsCodeblocks { get; }
    }

    /// <summary>
    /// The rules that one event runs, in order.
    /// </summary>
    public class RulesOnEvent
    {
        public RulesOnEvent(InventorEventCode eventType)
        {
            EventType = eventType;
        }

        public InventorEventCode EventType { get; }

        public List<RuleOnEvent> Rules { get; } = new List<RuleOnEvent>();
    }
}
