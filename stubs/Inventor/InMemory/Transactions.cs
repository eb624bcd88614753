// Stand-in for the CAD host: transactions, undo and redo, and the data that add-ins keep in a
// document. Add-in data is a JSON section of the document file, one entry per add-in, e.g.
//   { "AddInData": { "iLogicRules": [ { "Name": "Rule0", "Text": "...", "CodeblocksData": "..." } ] } }
// A transaction records what the document holds (its JSON, add-in data included) as it was before
// and after it, so that abort, undo and redo put it back; one started on no document records nothing. Undo and redo are the host's commands; the stand-in offers them as
// UndoTransaction and RedoTransaction and raises an event for each, and one for each transaction
// that can no longer be redone.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Inventor.InMemory
{
    public partial class Document
    {
        [JsonProperty]
        public JObject AddInData { get; set; } = new JObject();

        public bool ShouldSerializeAddInData() => AddInData.HasValues;
    }

    public partial class Application
    {
        public Inventor.TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public partial class TransactionManager : Inventor.TransactionManager
    {
        private readonly Stack<Transaction> undoStack = new Stack<Transaction>();
        private readonly Stack<Transaction> redoStack = new Stack<Transaction>();
        private int lastId;

        public event Action<Transaction> TransactionUndone;
        public event Action<Transaction> TransactionRedone;
        public event Action<Transaction> TransactionDeleted;

        public Inventor.Transaction StartTransaction(_Document Document, string DisplayName) =>
            new Transaction(this, ++lastId, (Document)Document, DisplayName);

        /// <summary>An ended transaction can be undone; the ones undone before it can no longer be redone.</summary>
        internal void OnEnd(Transaction transaction)
        {
            undoStack.Push(transaction);
            while (redoStack.Count > 0)
            {
                var deleted = redoStack.Pop();
                TransactionDeleted?.Invoke(deleted);
            }
        }

        /// <summary>Undoes the last transaction; false when there is none.</summary>
        public bool UndoTransaction() => Move(undoStack, redoStack, false);

        /// <summary>Redoes the last transaction undone; false when there is none.</summary>
        public bool RedoTransaction() => Move(redoStack, undoStack, true);

        private bool Move(Stack<Transaction> from, Stack<Transaction> to, bool redo)
        {
            if (from.Count == 0)
                return false;
            var transaction = from.Pop();
            transaction.Document?.Restore(redo ? transaction.After : transaction.Before);
            to.Push(transaction);
            (redo ? TransactionRedone : TransactionUndone)?.Invoke(transaction);
            return true;
        }
    }

    public partial class Transaction : Inventor.Transaction
    {
        private readonly TransactionManager manager;

        public Transaction(TransactionManager manager, int id, Document document, string displayName)
        {
            this.manager = manager;
            Id = id;
            Document = document;
            DisplayName = displayName;
            Before = document?.Snapshot();
        }

        public int Id { get; }
        public Document Document { get; }
        public string DisplayName { get; }
        public JObject Before { get; }
        public JObject After { get; private set; }

        public void End()
        {
            After = Document?.Snapshot();
            if (Document != null)
                Document.Dirty = true;
            manager.OnEnd(this);
        }

        /// <summary>Puts the document back as it was when the transaction started.</summary>
        public void Abort() => Document?.Restore(Before);
    }
}
