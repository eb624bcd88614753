// Stand-in for the rules engine's central object (namespace Autodesk.iLogic.Core): the ids of the
// transactions the engine and its editors run, the compiled code of each rule, and the manager
// that hears the host's transactions being undone, redone and discarded. Undo and redo are passed
// on as the rules browser's BrowserReload; a discarded transaction as OnDelete.
using System;
using System.Collections.Generic;
using iLogic;
using Autodesk.iLogic.Core.InventorEvents;

namespace Autodesk.iLogic.Core
{
    public class iLogicCentral
    {
        public static iLogicCentral Instance { get; } = new iLogicCentral();

        public TransactionEventsManager TransactionEventsManager { get; } = new TransactionEventsManager();

        /// <summary>Transactions run by the engine and its editors, which are not the user's own edits.</summary>
        public HashSet<int> TransactionIds { get; } = new HashSet<int>();

        /// <summary>The code each rule compiled to, by document and rule name; dropped when the rule changes.</summary>
        internal Dictionary<(Inventor.Document, string), string> CodeAssemblies { get; } = new Dictionary<(Inventor.Document, string), string>();

        internal static (Inventor.Document, string) CodeKey(ILmiRule rule)
        {
            return ((rule as RuleStorage.RuleInDocument)?.Document, rule.Name.ToLowerInvariant());
        }
    }

    public class TransactionEventsManager
    {
        private Inventor.InMemory.TransactionManager _transactionManager;

        /// <summary>Raised with the id of a transaction that can no longer be undone or redone.</summary>
        public event EventHandler<int> OnDelete;

        /// <summary>Listens to the transactions of this application, and no longer to those of the one before.</summary>
        internal void Attach(Inventor.Application application)
        {
            if (_transactionManager != null)
            {
                _transactionManager.TransactionUndone -= OnUndone;
                _transactionManager.TransactionRedone -= OnRedone;
                _transactionManager.TransactionDeleted -= OnDeleted;
            }
            _transactionManager = application?.TransactionManager as Inventor.InMemory.TransactionManager;
            if (_transactionManager != null)
            {
                _transactionManager.TransactionUndone += OnUndone;
                _transactionManager.TransactionRedone += OnRedone;
                _transactionManager.TransactionDeleted += OnDeleted;
            }
        }

        private void OnUndone(Inventor.InMemory.Transaction transaction)
        {
            IlogicBrowserRuleDataEvents.OnBrowserReload(transaction.Document, true, new TransactionEventArgs(transaction.Id, transaction.Id));
        }

        private void OnRedone(Inventor.InMemory.Transaction transaction)
        {
            IlogicBrowserRuleDataEvents.OnBrowserReload(transaction.Document, false, new TransactionEventArgs(transaction.Id, transaction.Id));
        }

        private void OnDeleted(Inventor.InMemory.Transaction transaction)
        {
            OnDelete?.Invoke(this, transaction.Id);
        }
    }
}
