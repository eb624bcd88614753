/*
 * Shows modal warning prompts titled with the rule name and turns the user's button choice into a
 * bool: a Yes/No question about saving changes, defaulting to Yes, and an OK/Cancel question about
 * closing the document.
 */
using Autodesk.iLogic.Codeblocks.Resources;
using Inventor;
using System.Windows.Forms;
using iLogic.Utility;

namespace Autodesk.iLogic.Codeblocks.RuleEditor
{
    internal class SavePrompts
    {
        internal static bool ConfirmSaveWithUser(string ruleName)
        {
            DialogResult dialogResult = PromptUtil.ShowPrompt(ResourceStrings.SaveChangesToRuleQuestion,
                string.Format(ResourceStrings.DockableWindowTitleWithRule, ruleName),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
                PromptMessageRestrictionsEnum.kNoRestriction);

            // Only Yes counts as consent, so No yields false.
            return dialogResult == DialogResult.Yes;
        }
        internal static bool AllowCloseDocument(string ruleName)
        {
            DialogResult dialogResult = PromptUtil.ShowPrompt(ResourceStrings.AllowCloseDocumentQuestion,
                string.Format(ResourceStrings.DockableWindowTitleWithRule, ruleName),
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
                PromptMessageRestrictionsEnum.kNoRestriction);

            // Any result other than Cancel, including OK, allows the close.
            return dialogResult != DialogResult.Cancel;
        }
    }
}
