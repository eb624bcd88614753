using Autodesk.iLogic.Codeblocks.Client;
using Autodesk.iLogic.CommonUI;
using Inventor;

using giLogic = global::iLogic;

namespace Autodesk.iLogic.Codeblocks.RuleEditor
{
    /// <summary>
    /// Class that handles edit requests. This is called via reflection.
    /// DO NOT RENAME THIS CLASS NOR THIS METHOD WITHOUT ALSO CHANGING THE RELATED CODE in EditRule.cs in iLogicEmbed.
    /// </summary>
    public class EditorLauncher
    {
        /// <summary>
        /// Set once by the constructor; every EditRule call on this launcher targets this document.
        /// </summary>
        private readonly Document m_doc;
        public EditorLauncher(Inventor.Document doc)
        {
            m_doc = doc;
        }

        public int EditRule(giLogic.ILmiRule rule, int addRuleTransactionId, bool allowRunAfterEdit)
        {
            CodeblocksWebView webView = CodeblocksWebView.Instance;
            CodeblocksHostObject hostObject = webView.GetHostObject();
            hostObject.CurrentDocument = m_doc;
            hostObject.CurrentRule = rule;

            // Zero means no add-rule transaction; otherwise the id is recorded so a later redo of
            // that add can be recognized.
            if (addRuleTransactionId != 0)
                hostObject.SetAddRuleTransactionId(addRuleTransactionId);

            webView.ShowCodeblocksWebView();
            // The view is shown before the rule is loaded into the web app.
            hostObject.LoadRuleInWebApp();

            return 0;
        }

        public static void PromptToSaveRuleIfNecessary()
        {
            if (CodeblocksWebView.HasInstance)
            { 
                CodeblocksWebView webView = CodeblocksWebView.Instance;
                webView.ShowCodeblocksWebView();
                webView.GetHostObject().PromptToSaveRuleIfModified();
            }
        }
    }
}
