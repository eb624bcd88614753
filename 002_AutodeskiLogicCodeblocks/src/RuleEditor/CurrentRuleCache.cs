using Autodesk.iLogic.Core;
using Autodesk.iLogic.Core.InventorEvents;
using Autodesk.iLogic.Codeblocks.Client;
using Autodesk.iLogic.Codeblocks.Resources;
using Inventor;
using System;
using System.Diagnostics;
using giLogic = global::iLogic;

using static iLogic.RuleVisitorRunner;

namespace Autodesk.iLogic.Codeblocks.RuleEditor
{
    internal class CurrentRuleCache
    {
        private CodeblocksHostObject _hostObject;

        private Inventor.Document? _currentDocument;
        private giLogic.ILmiRule? _currentRule;
        private string? _combinedRuleContents;
        private bool _ruleContentsModified = false;
        private RuleTransactionRecord? _lastRuleTransactionRecord;

        internal CurrentRuleCache(CodeblocksHostObject hostObject)
        {
            _hostObject = hostObject;

            RuleSavedCheck += RuleVisitorRunner_RuleSavedCheck;
        }

        internal void Detach()
        {
            RuleSavedCheck -= RuleVisitorRunner_RuleSavedCheck;
        }

        internal Inventor.Document? CurrentDocument
        {
            get { return _currentDocument; }
            set { _currentDocument = value; }
        }
        internal giLogic.ILmiRule? CurrentRule
        {
            get { return _currentRule; }
            set { _currentRule = value; }
        }
        internal void SetAddRuleTransactionId(int transactionId)
        {
            _lastRuleTransactionRecord = new RuleTransactionRecord(transactionId, RuleCommand.Add, CurrentDocument, CurrentRule);
            #if DEBUG
            Debug.WriteLine("SET ADD TRANSACTION ID: " + transactionId);
            #endif
        }

        #region <Respond to RuleVisitorRunner.RuleSavedCheck message>
        private void RuleVisitorRunner_RuleSavedCheck(object? sender, RuleSavedCheckEventArgs e)
        {
            // If the document matches
            if (e.Document == CurrentDocument)
            {
                if (e.Rule.Name == CurrentRule?.Name)
                {
                    EnsureSaved();
                }
            }
        }
        #endregion

        internal bool HasUnsavedChanges => _ruleContentsModified;

        internal string? CombinedRuleContents
        {
            get { return _combinedRuleContents; }
            set
            {
                _combinedRuleContents = value;
                _ruleContentsModified = true;
            }
        }
        internal void ClearCache()
        {
            _ruleContentsModified = false;
        }
        internal void EnsureSaved()
        {
            if (_ruleContentsModified)
            {
                SaveContents();
                _ruleContentsModified = false;
            }
        }
        internal bool ApplicationIsClosing { get; set; }
        internal void PromptToSaveIfModified()
        {
            if (ApplicationIsClosing)
                return;

            if (_ruleContentsModified)
            {
                if (SavePrompts.ConfirmSaveWithUser(CurrentRule?.Name))
                {
                    SaveContents();
                    _ruleContentsModified = false;
                }
                else
                {
                    ClearCache();
                }
            }
        }

        private void SaveContents()
        {
            giLogic.ILmiRule? currentRule = CurrentRule;
            if (currentRule == null)
                return;

            Inventor.Application invApplication = iLogicAddInConnector.Application;
            string transactionName = ResourceStrings.SaveRuleTransactionName;
            Transaction? transaction = invApplication.TransactionManager.StartTransaction(CurrentDocument as _Document, transactionName);

            // Record the transaction ID, so that edits that happen as part of it
            // are not logged as user edits, even if undone.
            iLogicCentral.Instance.TransactionIds.Add(transaction.Id);

            try
            {
                (string codeblocksData, string ruleText) = GetCodeblocksDataAndText(_combinedRuleContents);

                // Store the results.
                currentRule.CodeblocksData = codeblocksData;   //Set Codeblocks metadata
                currentRule.RuleText = ruleText;               //Set Regular rule text

                // Clear out anything that might be been cached based upon the contents.
                currentRule.ClearParamSets();

                // The rule may have been edited its contents and compiled in Codeblocks. Just 
                // clear out the code because we really don't know what cached data it may have.
                giLogic.RuleEditAndRun.ClearCodeAssembly(currentRule, iLogicCentral.Instance);
            }
            catch
            {
                transaction.Abort();
                transaction = null;
                throw;
            }
            if (transaction != null)
            {
                transaction.End();

                // Because this method could be called when the codeblocks CallSetRuleSavedStatus is not in
                // the call stack, call the sister method that also updates the UI.
                _hostObject.CallSetRuleSavedStatus(true);

                // Track this for the undo/redo system
                _lastRuleTransactionRecord = new RuleTransactionRecord(transaction.Id, RuleCommand.Update, CurrentDocument, currentRule);

                // Also track this in ImportantTransactionIds.
                _hostObject.AddImportantTransaction(transaction.Id, RuleCommand.Update);
            }
        }
        internal static (string codeblocksData, string ruleText) GetCodeblocksDataAndText(string? combinedContents, bool needRuleText = true)
        {
            int indexOfSeparator = combinedContents.IndexOf('\u001E');

            string codeblocksData = combinedContents.Substring(0, indexOfSeparator);
            string? ruleText = needRuleText ? combinedContents.Substring(indexOfSeparator + 1) : null;

           return (codeblocksData, ruleText);
        }
        internal void OnTransactionUndo(TransactionEventArgs transactionEventArgs)
        {
            #if DEBUG
            Debug.WriteLine("C undo transaction IDs: " + transactionEventArgs);
            #endif

            // Only update the record if it's for the current rule.
            // Because the AddRule command record is a bit different, don't get excited about those.
            if (_lastRuleTransactionRecord != null && 
                transactionEventArgs.Contains(_lastRuleTransactionRecord.TransactionId) &&
                _lastRuleTransactionRecord.Document == CurrentDocument &&
                giLogic.RuleStorage.RuleInDocumentForEqualsTest.RulesAreEqual(_lastRuleTransactionRecord.Rule, CurrentRule) &&
                _ruleContentsModified)
            {
                _lastRuleTransactionRecord.UnsavedRuleContents = _combinedRuleContents;
                #if DEBUG
                Debug.WriteLine("C saved off: " + _lastRuleTransactionRecord.UnsavedRuleContents);
                #endif
            }
        }
        internal RuleTransactionRecord? OnTransactionRedoCheckAddRule(TransactionEventArgs transactionEventArgs)
        {
            #if DEBUG
            Debug.WriteLine($"Code blocks: on redo; _lastRuleTransactionId = {_lastRuleTransactionRecord?.TransactionId}");
            #endif
            return (_lastRuleTransactionRecord != null 
                && transactionEventArgs.Contains(_lastRuleTransactionRecord.TransactionId) 
                && _lastRuleTransactionRecord.Command == RuleCommand.Add) ? _lastRuleTransactionRecord : null;
        }
        internal string? OnTransactionRedoGetCachedData(TransactionEventArgs transactionEventArgs)
        {
            if (_lastRuleTransactionRecord != null &&
                transactionEventArgs.Contains(_lastRuleTransactionRecord.TransactionId) &&
                !string.IsNullOrEmpty(_lastRuleTransactionRecord.UnsavedRuleContents))
            {
                CombinedRuleContents = _lastRuleTransactionRecord.UnsavedRuleContents;

                #if DEBUG
                Debug.WriteLine($"Code blocks: redo is restoring data {_lastRuleTransactionRecord.UnsavedRuleContents}");
                #endif

                return GetCodeblocksDataAndText(_lastRuleTransactionRecord.UnsavedRuleContents, needRuleText:false).codeblocksData;
            }
            return null;
        }
    }
    internal class RuleTransactionRecord
    {
        internal RuleTransactionRecord(int transactionId, RuleCommand command, Document? doc, giLogic.ILmiRule? rule)
        {
            TransactionId = transactionId;
            Command = command;
            Document = doc;
            Rule = rule;
        }

        internal int TransactionId { get; }
        internal RuleCommand Command { get; }
        internal Document? Document { get; }
        internal giLogic.ILmiRule? Rule { get; }

        internal string? UnsavedRuleContents { get; set; }
    }
}
