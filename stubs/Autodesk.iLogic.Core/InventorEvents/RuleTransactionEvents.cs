// Stand-in for the rules engine's transaction events (namespace Autodesk.iLogic.Core.InventorEvents):
// the commands it runs on rules inside host transactions, and the range of transactions that an
// undo or redo went through.
using System;

namespace Autodesk.iLogic.Core.InventorEvents
{
    public enum RuleCommand
    {
        AddRule,
        DeleteRule,
        Update,
        /// <summary>The same command as AddRule, under the name part 002's rule cache uses.</summary>
        Add = AddRule,
    }

    public class RuleTransactionEventArgs : EventArgs
    {
        public RuleTransactionEventArgs(RuleCommand command, int transactionId)
        {
            Command = command;
            TransactionId = transactionId;
        }

        public RuleCommand Command { get; }
        public int TransactionId { get; }
    }

    public static class RuleTransactionEvents
    {
        /// <summary>Raised by the engine with the id of each transaction in which it adds or deletes a rule.</summary>
        public static event EventHandler<RuleTransactionEventArgs> GeneralRuleTransaction;

        internal static void OnGeneralRuleTransaction(RuleCommand command, int transactionId)
        {
            GeneralRuleTransaction?.Invoke(null, new RuleTransactionEventArgs(command, transactionId));
        }
    }

    /// <summary>The transactions from FirstId to LastId, both included.</summary>
    public class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(int firstId, int lastId)
        {
            FirstId = firstId;
            LastId = lastId;
        }

        public int FirstId { get; }
        public int LastId { get; }

        public bool Contains(int transactionId)
        {
            return transactionId >= FirstId && transactionId <= LastId;
        }

        public override string ToString()
        {
            return $"{FirstId}-{LastId}";
        }
    }
}
