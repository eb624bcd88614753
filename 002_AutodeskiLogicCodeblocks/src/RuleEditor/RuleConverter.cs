using Autodesk.iLogic.Codeblocks.Resources;
using Inventor;
using System.Collections.Generic;

using Autodesk.iLogic.Core;
using System.Windows.Forms;
using iLogic.Utility;
using giLogic = global::iLogic;

namespace Autodesk.iLogic.Codeblocks.RuleEditor
{
    /// <summary>
    /// Converts rules from Codeblocks to regular, text-based rules. Codeblock data will be removed.
    /// </summary>
    public class RuleConverter
    {
        /// <summary>
        /// Converts rules from Codeblocks to regular, text-based rules.
        /// The Codeblocks rules remain in the document but as text-based rules.
        /// This method is accessed via reflection.
        /// DO NOT RENAME THIS CLASS NOR THIS METHOD WITHOUT ALSO CHANGING THE RELATED CODE in RuleConverter.cs in iLogicEmbed.
        /// </summary>
        /// <param name="codeBlocksRules">The rules to convert.</param>
        public static void ConvertToText(List<global::iLogic.ILmiRule> codeBlocksRules, Inventor.Application app, Inventor.Document doc)
        {
            // Declining the prompt leaves every rule, the editor and the document untouched.
            if (!ConfirmWithUser()) return;

            if (CodeblocksWebView.HasInstance)
            {
                var hostObject = CodeblocksWebView.Instance.GetHostObject();
                var hostObjectRule = hostObject.CurrentRuleCache.CurrentRule;

                // If this rule is current in the host (i.e., editor), clear out the editor and it's cached data.
                if (hostObject != null)
                {
                    foreach(var rule in codeBlocksRules)
                    {
                        // Compared by reference, so only the exact rule object open in the editor
                        // is matched.
                        if (rule == hostObjectRule)
                        {
                            // Pending editor changes are saved first so the rule text converted
                            // below holds them; clearing the editor before this would lose them.
                            hostObject.CurrentRuleCache.EnsureSaved();
                            hostObject.ClearEditorRule();
                            ActiveRuleTracker.Instance.ClearActiveRuleName(doc);
                        }
                    }
                }
            }

            string transactionName = ResourceStrings.ConvertRuleTransactionName;
            // All rules convert inside one transaction, so a single undo restores their Codeblocks
            // data.
            Transaction transaction = app.TransactionManager.StartTransaction(doc as _Document, transactionName);

            // Record the transaction ID, so that edits that happen as part of it
            // are not logged as user edits, even if undone.
            iLogicCentral.Instance.TransactionIds.Add(transaction.Id);

            try
            {
                foreach (global::iLogic.ILmiRule rule in codeBlocksRules)
                {
                    // RuleText already holds the text generated from the blocks; copying it into
                    // RawRuleText keeps the rule runnable once the block data is emptied.
                    rule.RawRuleText = rule.RuleText;
                    rule.CodeblocksData = string.Empty;
                }
            }
            catch
            {
                // Any failure aborts the whole transaction, so rules changed before the failing
                // one are rolled back too.
                transaction.Abort();
                transaction = null;
            }
            if (transaction != null)
                transaction.End();
        }

        internal static bool ConfirmWithUser()
        {
            // The default button is No, so pressing Enter does not convert.
            return PromptUtil.ShowPrompt(ResourceStrings.ConvertToTextConfirm,
                ResourceStrings.DockableWindowTitleNoRule,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2, PromptMessageRestrictionsEnum.kNoRestriction) == DialogResult.Yes;
        }
    }
}
