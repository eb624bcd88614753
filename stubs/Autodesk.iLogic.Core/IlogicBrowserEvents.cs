// Stand-in for the rules engine's rules browser (namespace Autodesk.iLogic.Core): the operations on
// its rule nodes (rename, delete), which run in host transactions, and the events it raises so that
// an open editor follows them: before and after a delete, on a rename, on the undo or redo of a
// transaction (BrowserReload), when a document becomes active, and when the browser asks which rule
// the editor shows.
using System;
using System.Collections.Generic;
using Autodesk.iLogic.Core.InventorEvents;
using iLogic;
using Inventor;

namespace Autodesk.iLogic.Core
{
    public static class IlogicBrowserNodeOperations
    {
        public static event EventHandler<BeforeDeleteRulesEventArgs> BeforeDeleteRules;
        public static event EventHandler<InternalRuleDeletedEventArgs> InternalRuleDeleted;
        public static event EventHandler<RuleRenamedEventArgs> RuleRenamed;

        public static void RenameRule(Document document, RuleStorage.RuleInDocument rule, string newName)
        {
            string oldName = rule.Name;
            Transaction transaction = iLogicAddInConnector.Application.TransactionManager.StartTransaction(document as _Document, "Rename Rule");
            new RuleStorage.DocumentRuleList(document).RenameRule(rule, newName);
            transaction.End();
            RuleRenamed?.Invoke(null, new RuleRenamedEventArgs(document, oldName, newName));
        }

        public static void DeleteRules(Document document, List<RuleStorage.RuleInDocument> rules)
        {
            BeforeDeleteRules?.Invoke(null, new BeforeDeleteRulesEventArgs(document, rules));
            Transaction transaction = iLogicAddInConnector.Application.TransactionManager.StartTransaction(document as _Document, "Delete Rule");
            var ruleList = new RuleStorage.DocumentRuleList(document);
            foreach (RuleStorage.RuleInDocument rule in rules)
                ruleList.RemoveRule(rule);
            RuleTransactionEvents.OnGeneralRuleTransaction(RuleCommand.DeleteRule, transaction.Id);
            transaction.End();
            foreach (RuleStorage.RuleInDocument rule in rules)
                InternalRuleDeleted?.Invoke(null, new InternalRuleDeletedEventArgs(rule));
        }
    }

    public static class IlogicBrowserRuleDataEvents
    {
        public static event EventHandler<BrowserReloadEventArgs> BrowserReload;
        public static event EventHandler<RuleInEditorEventArgs> RuleInEditor;
        public static event EventHandler<DocumentActivatedEventArgs> DocumentActivated;

        internal static void OnBrowserReload(Document document, bool isUndo, TransactionEventArgs transactionEventArgs)
        {
            BrowserReload?.Invoke(null, new BrowserReloadEventArgs(document, isUndo, transactionEventArgs));
        }

        /// <summary>Asks the editor which document and rule it shows; both null when there is none.</summary>
        public static RuleInEditorEventArgs GetRuleInEditor()
        {
            var e = new RuleInEditorEventArgs();
            RuleInEditor?.Invoke(null, e);
            return e;
        }

        public static void ActivateDocument(Document document)
        {
            document.Activate();
            DocumentActivated?.Invoke(null, new DocumentActivatedEventArgs(document));
        }
    }

    public class RuleRenamedEventArgs : EventArgs
    {
        public RuleRenamedEventArgs(Document document, string oldName, string newName)
        {
            Document = document;
            OldName = oldName;
            NewName = newName;
        }

        public Document Document { get; }
        public string OldName { get; }
        public string NewName { get; }
    }

    public class BeforeDeleteRulesEventArgs : EventArgs
    {
        public BeforeDeleteRulesEventArgs(Document document, List<RuleStorage.RuleInDocument> rules)
        {
            Document = document;
            Rules = rules;
        }

        public Document Document { get; }
        public List<RuleStorage.RuleInDocument> Rules { get; }
    }

    public class InternalRuleDeletedEventArgs : EventArgs
    {
        public InternalRuleDeletedEventArgs(ILmiRule rule)
        {
            Rule = rule;
        }

        public ILmiRule Rule { get; }
    }

    public class BrowserReloadEventArgs : EventArgs
    {
        public BrowserReloadEventArgs(Document document, bool isUndo, TransactionEventArgs transactionEventArgs)
        {
            Document = document;
            IsUndo = isUndo;
            TransactionEventArgs = transactionEventArgs;
        }

        public Document Document { get; }
        public bool IsUndo { get; }
        public TransactionEventArgs TransactionEventArgs { get; }
    }

    public class RuleInEditorEventArgs : EventArgs
    {
        public Document Document { get; set; }
        public ILmiRule Rule { get; set; }
    }

    public class DocumentActivatedEventArgs : EventArgs
    {
        public DocumentActivatedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public ILmiRule GetRule(string name)
        {
            return new RuleStorage.DocumentRuleList(Document).GetRule(name);
        }
    }
}
